/*
 * Stores one named configuration value as nullable strings under an integer identifier.
 */
namespace DraleFen.JDescarga.Domain.Entities
{
    public class CfdiSetting
    {
        public int CfdiSettingId { get; set; }
        public string? ConfigurationName { get; set; }
        public string? Value { get; set; }
    }
}
