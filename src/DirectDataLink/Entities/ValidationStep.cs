/*
 * Describes one scan validation step. ErrorMessage checks the scanned value against the step and
 * returns a localized message on failure or an empty string on success.
 */
using DirectDataLink.Resources;

namespace DirectDataLink.Entities
{
    public class ValidationStep
    {
        public string ScanedValue { get; set; }
        public string EqualToValue { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string StartWith { get; set; }
        public string Format { get; set; }
        public int Length { get; set; }
        public bool Visible { get; set; }
        public bool SAPNumber { get; set; }

        public string ErrorMessage
        {
            get
            {
                // When EqualToValue is set, it is the only rule checked, and StartWith and Length
                // are ignored.
                if (!string.IsNullOrEmpty(this.EqualToValue))
                {
                    if (this.EqualToValue != this.ScanedValue)
                        return string.Format(ApplicationResource.txt_InvalidValue, this.EqualToValue);
                }
                else
                {
                    // The combined message appears only when both the prefix and the length are
                    // wrong. With StartWith "AB" and Length 5, "XY1" gets it, while "XY123" falls
                    // through to the prefix-only message. ScanedValue must be non-null once either
                    // rule is set.
                    if (!string.IsNullOrEmpty(this.StartWith) && this.Length > 0 && (!this.ScanedValue.StartsWith(this.StartWith) && this.ScanedValue.Length != this.Length))
                        return string.Format(ApplicationResource.txt_InvalidStartWithAndInvalidLength, this.StartWith, this.Length);

                    if (!string.IsNullOrEmpty(this.StartWith) && !this.ScanedValue.StartsWith(this.StartWith))
                        return string.Format(ApplicationResource.txt_InvalidStartWith, this.StartWith);

                    // A Length of zero or less turns the length check off.
                    if (this.Length > 0 && this.ScanedValue.Length != this.Length)
                        return string.Format(ApplicationResource.txt_InvalidLength, this.Length);
                }

                return string.Empty;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
