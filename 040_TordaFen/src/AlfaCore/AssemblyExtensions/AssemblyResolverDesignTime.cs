/*
 * Reads a compiled assembly's metadata without running any of its code. Each public method builds
 * its own MetadataLoadContext over the runtime directory's DLLs plus a fixed list of product
 * assembly names. It then loads the requested assembly from a path derived from its name, walks
 * its types and filters them by kind, visibility or custom-attribute constructor arguments. Each
 * call creates and disposes its own context, so calls share no state and results are gathered
 * before the context is disposed. The two methods that return names sort them; the methods that
 * return Type lists keep the order GetTypes yields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using QuanoLix;
using System.Reflection;

namespace AlfaCore.AssemblyExtensions;

public class AssemblyResolverDesignTime
{
    /// <summary>
    /// The caller owns the returned context and must dispose it, which each caller here does with a
    /// using block. The runtime directory listing is what lets the resolver supply the core library
    /// that the context requires.
    /// </summary>
    MetadataLoadContext InitiateMetadataLoadContext()
    {
        // The resolver sees every runtime DLL plus the product assemblies, listed by bare file
        // name. Types from any other dependency fail to resolve while being inspected.
        var coreAssemblies = new List<string>(Directory.GetFiles(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "*.dll"))
        {
            "AlfaCore.dll",
            "QuanoLix.dll",
            "PrideRen.dll",
            "ZendeLin.dll"
        };
        var resolver = new PathAssemblyResolver(coreAssemblies);
        // No core assembly name is passed, so the context asks the resolver for a core library,
        // which the runtime DLL list provides.
        return new MetadataLoadContext(resolver);
    }

    /// <summary>
    /// The path is built from the name alone. For "Foo" and a base directory of C:\app\bin\, the
    /// result is C:\app\bin\..\solution\Foo.dll, and the ".." is resolved by the file system on
    /// load. A name that already ends in ".dll" would end in ".dll.dll".
    /// </summary>
    string GetAssemblyFullPathName(string assemblyName)
    {
        var curAppDomain = AppDomain.CurrentDomain;
        const string extension = ".dll";
        var name = assemblyName + extension;
        // The assembly is looked up in a "solution" folder next to the base directory, using a
        // backslash path separator.
        return Path.Combine(curAppDomain.BaseDirectory, "..\\solution", name);
    }

    public void GetAll(string assemblyName)
    {
        var path = GetAssemblyFullPathName(assemblyName);
        var originalLoadContext = InitiateMetadataLoadContext();

        // Disposing the context unloads all metadata, so Type objects from it must not be used
        // after the using block ends.
        using (originalLoadContext)
        {
            // Loading happens outside every try block, so a missing or unreadable file at path
            // leaves the method with an exception.
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            var info = assembly.GetName();
            var attributes = assembly.GetCustomAttributesData();

            foreach (var at in attributes)
            {
                try
                {
                }
                catch (FileNotFoundException)
                {
                }
            }

            // GetTypes is also called outside the try, so any exception it throws ends the method.
            foreach (var item in assembly.GetTypes())
            {
                try
                {
                    // Reading BaseType can require resolving another assembly, and the context
                    // reports an unresolvable one as FileNotFoundException, which the handler
                    // below catches.
                    var baseType = item.BaseType;
                    if (!item.IsClass)
                    {
                        if (item.IsValueType)
                        {
                            if (string.Equals(baseType?.FullName, "System.Enum", StringComparison.InvariantCulture))
                            {
                            }
                        }
                        else if (item.IsInterface)
                        {
                        }
                    }

                    if (item.IsClass)
                    {
                        // Here the baseType check has no null guard.
                        _ = string.Equals(baseType.FullName, "System.Object", StringComparison.InvariantCulture);
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
        }
    }

    /// <summary>
    /// This returns the full names of public classes whose TorlafenClassAttribute has a constructor
    /// argument equal to aCategory, sorted.
    /// </summary>
    public AlfaStrArray GetClasses(string assemblyName, string aCategory)
    {
        // Only names are collected. Unlike Type objects, strings stay valid after the context is
        // disposed.
        var res = new AlfaStrArray();
        var path = GetAssemblyFullPathName(assemblyName);

        var originalLoadContext = InitiateMetadataLoadContext();

        using (originalLoadContext)
        {
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            foreach (var item in assembly.GetTypes())
            {
                var typeInfo = item;
                try
                {
                    // Nested classes report IsPublic as false even when declared public, so only
                    // top-level public classes qualify.
                    if (typeInfo.IsClass && typeInfo.IsPublic)
                    {
                        // GetCustomAttributesData reads attribute data from metadata without
                        // creating attribute instances, which a metadata-only context cannot do.
                        var attrList = item.GetCustomAttributesData();
                        if (attrList.Count > 0)
                        {
                            foreach (var attr in attrList)
                            {
                                // Only the attribute's simple type name is compared, so an
                                // attribute with that name in any namespace counts. Resolving
                                // AttributeType may itself need another assembly, which is why
                                // this check sits inside the try.
                                if (attr.AttributeType.Name == "AlfaClassAttribute")
                                {
                                    foreach (var arg in attr.ConstructorArguments)
                                    {
                                        // The cast assumes each constructor argument is a string,
                                        // or null. Any other argument type throws
                                        // InvalidCastException, which the catch block does not
                                        // handle.
                                        if ((string)arg.Value == aCategory)
                                        {
                                            // A class is added once per matching argument, so
                                            // duplicates are possible.
                                            res.Add(item.FullName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    // A type whose metadata needs an unresolvable assembly is logged and skipped,
                    // and the remaining types are still scanned.
                    LogHelper.WriteDebug(LogSubjects.DesignTime, "Error in AssemblyResolverDesignTime.GetClasses ('" + assemblyName + "'): " + ex.Message);
                }

            }
        }
        // Sorting after the using block touches only the collected strings.
        res.Sort();
        return res;
    }

    /// <summary>
    /// Public enums are detected by a base type of System.Enum. The returned Types belong to a
    /// context that has already been disposed.
    /// </summary>
    public List<Type> GetEnums(string assemblyName)
    {
        var res = new List<Type>();
        var path = GetAssemblyFullPathName(assemblyName);
        var originalLoadContext = InitiateMetadataLoadContext();

        using (originalLoadContext)
        {
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            foreach (var item in assembly.GetTypes())
            {
                var typeInfo = item;
                var baseType = typeInfo.BaseType;

                try
                {
                    // Enums are value types, so this test narrows the candidates before the base
                    // type is compared. For a public enum Color, BaseType.FullName is
                    // "System.Enum", so Color is added.
                    if (typeInfo.IsValueType && typeInfo.IsPublic)
                    {
                        // The null-conditional keeps a type without a base type from throwing. A
                        // null name never equals "System.Enum", so such a type is skipped.
                        if (string.Equals(baseType?.FullName, "System.Enum", StringComparison.InvariantCulture))
                        {
                            res.Add(item);
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.WriteDebug(LogSubjects.DesignTime, "Error in AssemblyResolverDesignTime.GetEnums ('" + assemblyName + "'): " + ex.Message);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Structs are the public value types that are not enums.
    /// </summary>
    public List<Type> GetStructs(string assemblyName)
    {
        var res = new List<Type>();
        var path = GetAssemblyFullPathName(assemblyName);
        var originalLoadContext = InitiateMetadataLoadContext();

        using (originalLoadContext)
        {
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            foreach (var item in assembly.GetTypes())
            {
                var typeInfo = item;
                var baseType = typeInfo.BaseType;

                try
                {
                    // For a public struct Point, BaseType is System.ValueType, which fails the
                    // enum test, so Point is added. A public enum passes the enum test and is left
                    // out.
                    if (typeInfo.IsValueType && typeInfo.IsPublic)
                    {
                        if (!string.Equals(baseType?.FullName, "System.Enum", StringComparison.InvariantCulture))
                        {
                            res.Add(item);
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.WriteDebug(LogSubjects.DesignTime, "Error in AssemblyResolverDesignTime.GetStructs ('" + assemblyName + "'): " + ex.Message);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Returns top-level public interfaces in GetTypes order. Like the other Type lists, the
    /// entries come from a context that is disposed before the method returns.
    /// </summary>
    public List<Type> GetInterfaces(string assemblyName)
    {
        var res = new List<Type>();
        var path = GetAssemblyFullPathName(assemblyName);
        var originalLoadContext = InitiateMetadataLoadContext();

        using (originalLoadContext)
        {
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            foreach (var item in assembly.GetTypes())
            {
                var typeInfo = item;
                try
                {
                    // IsPublic is false for nested interfaces, so they are not returned.
                    if (typeInfo.IsInterface && typeInfo.IsPublic)
                    {
                        res.Add(item);
                    }
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.WriteDebug(LogSubjects.DesignTime, "Error in AssemblyResolverDesignTime.GetClasses ('" + assemblyName + "'): " + ex.Message);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// This returns sorted method names of the class whose full name exactly matches aClassName,
    /// within aCategory, where any method attribute has a constructor argument equal to
    /// aMethodType.
    /// </summary>
    public AlfaStrArray GetClassMethodsFromAssemblyManager(string assemblyName, string aClassName, string aCategory, string aMethodType)
    {
        var res = new AlfaStrArray();
        var path = GetAssemblyFullPathName(assemblyName);
        var originalLoadContext = InitiateMetadataLoadContext();

        using (originalLoadContext)
        {
            var assembly = originalLoadContext.LoadFromAssemblyPath(path);
            foreach (var item in assembly.GetTypes())
            {
                // DeclaredMethods is defined on TypeInfo, hence the conversion.
                var typeInfo = item.GetTypeInfo();
                try
                {
                    if (typeInfo.IsClass && typeInfo.IsPublic)
                    {
                        var attrList = item.GetCustomAttributesData();
                        if (attrList.Count > 0)
                        {
                            foreach (var attr in attrList)
                            {
                                if (attr.AttributeType.Name == "AlfaClassAttribute")
                                {
                                    foreach (var arg in attr.ConstructorArguments)
                                    {
                                        // The class-name test and the method scan run inside the
                                        // argument loop. A class whose attribute lists aCategory
                                        // twice therefore has its methods scanned, and added,
                                        // twice.
                                        if ((string)arg.Value == aCategory)
                                        {
                                            var cName = item.FullName;
                                            // This is an exact, case-sensitive full-name match.
                                            if (string.Compare(aClassName, cName, StringComparison.Ordinal)
                                                == 0)
                                            {
                                                // DeclaredMethods excludes inherited methods.
                                                var typeInfoDeclaredMethods = typeInfo.DeclaredMethods;
                                                // Every declared method is checked, whatever its
                                                // visibility or whether it is static.
                                                foreach (var method in typeInfoDeclaredMethods)
                                                {
                                                    // Every attribute on the method is inspected, not
                                                    // only attributes of one named type. Any constructor
                                                    // argument equal to aMethodType selects the method.
                                                    foreach (var methodCustomAttribute in method.CustomAttributes)
                                                    {
                                                        foreach (var attrArgument in methodCustomAttribute.ConstructorArguments)
                                                        {
                                                            if ((string)attrArgument.Value == aMethodType)
                                                            {
                                                                // Names can repeat. For overloads Run(int) and
                                                                // Run(string), both tagged with aMethodType, the
                                                                // result holds "Run" twice.
                                                                res.Add(method.Name);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    // As in the other methods, a type that needs an unresolvable assembly is
                    // logged and skipped rather than ending the scan.
                    LogHelper.WriteDebug(LogSubjects.DesignTime,
                        "Error in AssemblyResolverDesignTime.GetClasses ('" + assemblyName + "'): " + ex.Message);
                }
            }
        }
        // Sorting happens once the context is gone. The method names are plain strings, so they
        // are unaffected by disposal.
        res.Sort();
        return res;
    }
}
