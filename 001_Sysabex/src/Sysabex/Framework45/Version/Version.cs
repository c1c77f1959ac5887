using SmartAssembly;

namespace Sysabex.Framework45.Version
{
  /// <summary>
  /// Structure which provides the version of the runtime.
  /// </summary>
  [DoNotObfuscateType]
  [DoNotObfuscateControlFlow]
  public struct Version
  {
    /// <summary>
    /// Represents the runtime version information.
    /// </summary>
    [DoNotObfuscate]
    public static readonly string RuntimeVersion = "0.9.0.92"; 
  }
}
