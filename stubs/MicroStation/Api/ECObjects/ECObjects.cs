// Stand-in for the CAD host's EC data interfaces (not a rebuild): an instance's class and its
// named values, as the parts use them.
namespace Bentley.ECObjects.Schema
{
    public interface IECClass
    {
        string Name { get; }
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECInstance
    {
        Bentley.ECObjects.Schema.IECClass ClassDefinition { get; }
    }

    /// <summary>Values of an instance by property name.</summary>
    public interface IECNamedValueContainer
    {
        void SetAsString(string propertyName, string value);
    }
}
