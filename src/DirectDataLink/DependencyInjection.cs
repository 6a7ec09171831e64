using DirectDataLink.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace DirectDataLink
{
    /// <summary>
    /// Provides extension methods for registering DirectDataLinkProxy services in the dependency injection container.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Registers the DirectDataLinkProxy services in the service collection using configuration.
        /// </summary>
        /// <param name="services">The service collection to register the services to.</param>
        /// <param name="configuration">The configuration containing the DDLProxyConfiguration section.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddDirectDataLinkProxy(this IServiceCollection services, IConfiguration configuration)
        {
            //Configure options
            services.Configure<DDLProxyConfiguration>(configuration.GetSection(nameof(DDLProxyConfiguration)));

            //Register the injectable classes
            services.AddSingleton<IDirectDataLinkProxy, DirectDataLinkProxy>();

            //Return the populated service collection
            return services;
        }

        /// <summary>
        /// Registers the DirectDataLinkProxy services in the service collection using an explicit configuration.
        /// </summary>
        /// <param name="services">The service collection to register the services to.</param>
        /// <param name="ddlProxyConfiguration">The DDLProxyConfiguration instance.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddDirectDataLinkProxy(this IServiceCollection services, DDLProxyConfiguration ddlProxyConfiguration)
        {
            //Register the injectable classes
            services.AddSingleton<IDirectDataLinkProxy>(new DirectDataLinkProxy(ddlProxyConfiguration));

            //Return the populated service collection
            return services;
        }
    }
}
