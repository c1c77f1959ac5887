namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    /// <summary>A column whose values the list items handler extracts, with the kind of value it holds.</summary>
    public class ProvisioningField
    {
        public ProvisioningField(string name, ProvisioningFieldType fieldType)
        {
            Name = name;
            FieldType = fieldType;
        }

        public string Name { get; private set; }

        public ProvisioningFieldType FieldType { get; private set; }
    }
}
