using System;

// ReSharper disable CheckNamespace
namespace JetBrains.Annotations
{
    /// <summary>
    /// Conditions a value can be asserted against.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    internal enum AssertionConditionType
    {
        /// <summary>Indicates that the marked value is checked to be true.</summary>
        IS_TRUE = 0,

        /// <summary>Indicates that the marked value is checked to be false.</summary>
        IS_FALSE = 1,

        /// <summary>Indicates that the marked value is checked against 'null'.</summary>
        IS_NULL = 2,

        /// <summary>Indicates that the marked value is checked against 'not null'.</summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// UpdatedContent (6) includes the ModifyExistingContent bit (2) plus bit 4.
    /// </summary>
    [Flags]
    internal enum CollectionAccessType
    {
        /// <summary>
        /// No explicit action on the collection
        /// </summary>
        None = 0,

        /// <summary>
        /// Read-only access on the collection
        /// </summary>
        Read = 1,

        /// <summary>
        /// Modify existing content without changing the collection reference itself
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>Modify the content and change the collection reference</summary>
        UpdatedContent = 6
    }

    [Flags]
    internal enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1 | 2 | 4 = 7. It is declared before the members it uses, which C# allows for
        /// enum constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,

        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default refers to Itself before Itself is declared and has the value 1.
        /// </summary>
        Default = Itself,
        /// <summary>
        /// WithMembers = Itself | Members = 3, so both bits must stay distinct powers of two.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Members of entity marked with attribute are considered used
        /// </summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered used</summary>
        WithMembers = Itself | Members
    }
}
// ReSharper restore CheckNamespace
