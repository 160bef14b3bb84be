/*
 * Declares the COM interfaces and enums through which managed code reads and sets the
 * genetic-algorithm options of a native optimizer. IGeneticAlgorithmProperties holds the setters
 * shared by both variants. ISimpleGAProperties and IIncrementaGAProperties each repeat the
 * matching getters and add their own options: elitism, or a replacement scheme with an offspring
 * count. Because of TypeIdentifier, these are type-equivalent local declarations that the runtime
 * matches to the defining types by GUID, or by scope and name, rather than by assembly.
 */
using System;
using System.Runtime.InteropServices;

namespace OptimizationAlgoritms.interop
{
    [ComImport]
    [Guid("5C9BF159-F757-4550-9582-41B1F4F4E74B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IIncrementaGAProperties : IGeneticAlgorithmProperties
    {
        /// <summary>
        /// In an IUnknown-based interface each method maps to a vtable slot in declaration order,
        /// after the base interface's slots. Reordering or inserting members would therefore call a
        /// different native function.
        /// </summary>
        uint GetPopulationSize();
        double GetCrossOverProbability();
        double GetMutationProbability();
        EGeneticAlgorithmConvergenceType GetConvergenceType();
        uint GetGenerationCount();
        uint GetMinGenerationCount();
        double GetConvergenceRate();
        void SetReplacementScheme([In] EReplacementScheme _Val);
        EReplacementScheme GetReplacementScheme();
        void SetOffspringNumber([In] uint _Val);
        uint GetOffspringNumber();
    }

    [ComImport]
    [Guid("AB73A2DF-EF82-4715-BD27-BC3972C2AAAE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IGeneticAlgorithmProperties
    {
        /// <summary>
        /// The second argument is a uint flag, not a bool, so callers pass 0 or a nonzero number.
        /// </summary>
        void SetPopulationSize([In] uint _Size, [In] uint _lock_recalc);
        void SetCrossOverProbability([In] double _Val);
        void SetMutationProbability([In] double _Val);
        void SetConvergenceType([In] EGeneticAlgorithmConvergenceType _Val);
        void SetGenerationCount([In] uint _Val);
        void SetMinGenerationCount([In] uint _Val);
        void SetConvergenceRate([In] double _Val);
    }

    [ComImport]
    [Guid("C4DBC2E6-ACBA-44B3-AFE1-576161672046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface ISimpleGAProperties : IGeneticAlgorithmProperties
    {
        uint GetPopulationSize();
        double GetCrossOverProbability();
        double GetMutationProbability();
        EGeneticAlgorithmConvergenceType GetConvergenceType();
        uint GetGenerationCount();
        uint GetMinGenerationCount();
        double GetConvergenceRate();
        void SetEnableElitism([In] bool _Val);
        bool GetEnableElitism();
    }

    [TypeIdentifier("DF81B932-C367-41F7-AE3D-13DA7AAE9C66", "OptimizationAlgoritms.interop.EGeneticAlgorithmConvergenceType")]
    public enum EGeneticAlgorithmConvergenceType
    {
        EGenerationLimit,
        EProximalConvergence,
        /// <summary>
        /// EGenerationRate is an alias sharing the value 1 with EProximalConvergence.
        /// </summary>
        EGenerationRate = EProximalConvergence
    }

    [TypeIdentifier("DF81B932-C367-41F7-AE3D-13DA7AAE9C66", "OptimizationAlgoritms.interop.EReplacementScheme")]
    public enum EReplacementScheme
    {
        /// <summary>
        /// Values are implicit, so eWorst, eParent and eRandom are 0, 1 and 2, and inserting a
        /// member would shift the ones after it.
        /// </summary>
        eWorst,
        eParent,
        eRandom
    }
} /*OptimizationAlgoritms.interop*/
