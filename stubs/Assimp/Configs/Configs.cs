// Stand-in for AssimpNet's import configs (AssimpNet is not served by any registry). They tune
// libassimp's importer; exporting, the only thing done here, takes no such properties, so the
// context merely keeps them.
namespace Assimp.Configs;

public abstract class PropertyConfig
{
    protected PropertyConfig(object value) => Value = value;

    public object Value { get; }
}

public class MultithreadingConfig : PropertyConfig
{
    public MultithreadingConfig(int value) : base(value) { }
}

public class FavorSpeedConfig : PropertyConfig
{
    public FavorSpeedConfig(bool value) : base(value) { }
}
