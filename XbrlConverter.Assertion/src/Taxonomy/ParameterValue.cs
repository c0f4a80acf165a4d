/*
 * Carries one parameter's Name, Select, Required, As and Value, all set by the constructor and
 * still writable afterwards; none of them is validated.
 */
namespace XbrlConverter.Assertion.Taxonomy
{
    public class ParameterValue
    {
        public ParameterValue(string name, string select, bool required, string @as, string value)
        {
            Name = name;
            Select = select;
            Required = required;
            As = @as;
            Value = value;
        }

        public string Name { get; set; }
        public string Select { get; set; }
        public bool Required { get; set; }
        public string As { get; set; }
        public string Value { get; set; }
    }
}
