using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace TelsaVio.Tests;

/// <summary>
/// TelsaVio.dll carries WPF's ThemeInfo attribute, and reading any of its assembly attributes
/// resolves that type. WPF isn't here, so the tests hand the runtime a PresentationFramework
/// that holds only ThemeInfoAttribute and its enum.
/// </summary>
internal static class WpfAttributes
{
    [ModuleInitializer]
    internal static void Register() => AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
        new AssemblyName(e.Name).Name == "PresentationFramework" ? Assembly.Value : null;

    private static readonly Lazy<Assembly> Assembly = new(() =>
    {
        var asm = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
        var module = asm.DefineDynamicModule("PresentationFramework");
        var location = module.DefineEnum("System.Windows.ResourceDictionaryLocation", TypeAttributes.Public, typeof(int)).CreateType();
        var attribute = module.DefineType("System.Windows.ThemeInfoAttribute", TypeAttributes.Public | TypeAttributes.Sealed, typeof(Attribute));
        var ctor = attribute.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [location, location]);
        var il = ctor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, [])!);
        il.Emit(OpCodes.Ret);
        attribute.CreateType();
        return asm;
    });
}
