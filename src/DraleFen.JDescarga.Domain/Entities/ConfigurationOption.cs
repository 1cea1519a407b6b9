/*
 * Pairs a nullable configuration name with a nullable string value under an integer identifier.
 */
namespace DraleFen.JDescarga.Domain.Entities
{
    public class ConfigurationOption
    {
        public int ConfigurationOptionId { get; set; }
        public string? ConfigurationName { get; set; }
        public string? Value { get; set; }
    }
}
