/*
 * Declares marker attributes that hold no data and run no code. Every constructor body is empty,
 * so applying one only records its presence in metadata. The AttributeUsage on each class is the
 * only rule any of them enforces: it limits which kinds of element the attribute may decorate. Any
 * effect comes from code that looks for these attributes, not from the declarations themselves.
 */
using System;

namespace SmartAssembly
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotCaptureVariablesAttribute : Attribute
    {
        public DoNotCaptureVariablesAttribute()
        {
        }
    }
    /// <summary>
    /// Inherited = true matches the AttributeUsage default, and AllowMultiple keeps its default of
    /// false, so applying this attribute twice to the same element is a compile error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field, Inherited = true)]
    public sealed class DoNotCaptureAttribute : Attribute
    {
        public DoNotCaptureAttribute()
        {
        }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotSealTypeAttribute : Attribute
    {
        public DoNotSealTypeAttribute()
        {
        }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReportExceptionAttribute : Attribute
    {
        public ReportExceptionAttribute() { }
    }
    /// <summary>
    /// Unlike the other attribute classes here, this one is not sealed, so it can be subclassed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public class ReportUsageAttribute : Attribute
    {
        public ReportUsageAttribute() { }
        /// <summary>
        /// The featureName argument is discarded rather than stored, so an instance created through
        /// reflection exposes nothing of it; the string survives only in the attribute's metadata,
        /// where CustomAttributeData can read it.
        /// </summary>
        public ReportUsageAttribute(string featureName) { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ObfuscateControlFlowAttribute : Attribute
    {
        public ObfuscateControlFlowAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotObfuscateControlFlowAttribute : Attribute
    {
        public DoNotObfuscateControlFlowAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class EncodeStringsAttribute : Attribute
    {
        public EncodeStringsAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DoNotMoveAttribute : Attribute
    {
        public DoNotMoveAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotMoveMethodsAttribute : Attribute
    {
        public DoNotMoveMethodsAttribute() { }
    }
    /// <summary>
    /// AttributeTargets.All also admits assemblies, modules, parameters, return values, properties
    /// and events.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
        public DoNotObfuscateAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
        public DoNotObfuscateTypeAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class DoNotPruneTypeAttribute : Attribute
    {
        public DoNotPruneTypeAttribute() { }
    }
}
