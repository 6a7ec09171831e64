// Executes one operation of the template configuration: dotnet run --project example -- <operation> [name=value ...]
using DirectDataLink;
using DirectDataLink.Entities;
using Microsoft.Extensions.DependencyInjection;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: <operation> [name=value ...]");
    return 2;
}

DDLProxyConfiguration configuration = DDLProxyConfiguration.LoadMainConfiguration();
IDirectDataLinkProxy proxy = new ServiceCollection().AddDirectDataLinkProxy(configuration).BuildServiceProvider().GetRequiredService<IDirectDataLinkProxy>();

// Each argument after the operation splits at its first '=' only, so "a=b=c" gives name "a" and
// value "b=c"; an argument without '=' maps to an empty value, and a repeated name throws.
Dictionary<string, string> request = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
// Seeds the response with an empty value for each response variable of the operation, or leaves it
// empty when the lookup returns null.
Dictionary<string, string> response = configuration[args[0]]?.ResponseVariables.ToDictionary(v => v.Name, v => string.Empty) ?? new Dictionary<string, string>();

// Exit code 1 means the operation failed; 2 means no operation was given.
if (!proxy.PerformExecuteOperation(args[0], request, ref response, out string errorMessage))
{
    Console.Error.WriteLine(errorMessage);
    return 1;
}

// Prints each response variable as name=value, one per line.
foreach (KeyValuePair<string, string> variable in response)
{
    Console.WriteLine($"{variable.Key}={variable.Value}");
}

return 0;
