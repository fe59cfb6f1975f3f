using System.IO;
using System.Reflection;

namespace WorldCreator3.Core.Types;
/// <summary>
/// A settings attribute that writes its property's value into a shader's constant data itself,
/// for values that have no fixed-size layout of their own.
/// </summary>
public interface IDataAttribute {
   /// <summary>Bytes that Write adds.</summary>
   int GetSize();
   /// <summary>The field declaration for the generated shader.</summary>
   string GetName(PropertyInfo property, string name);
   void Write(MemoryStream stream, object value);
}
