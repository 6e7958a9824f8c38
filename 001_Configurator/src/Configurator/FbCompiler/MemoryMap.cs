/*
 * Declares the kinds of section, a region given by a 16-bit start and size, and the compiler
 * contract, which turns a scheme into bytes while reporting a log, errors and memory-map records,
 * and can check compiled bytes.
 */
using System;
using System.Collections.Generic;

namespace Configurator.FbCompiler
{
    public enum ESectionType { BinaryConfiguration, NetworkVariables, VisualScheme };

    public interface IRegion
    {
        UInt16 Start { get; }
        UInt16 Size { get; }
    }

    public interface IFBCompiler
    {
        byte[] CompileScheme(out string sLog, out string sErrors, out IEnumerable<LegMapRecord> MemoryMap);
        bool CheckCompiled(byte[] bytes, out string err);
    }
}
