/*
 * Enumerations for data types, controller models and register kinds.
 */
namespace Configurator.Enums
{
	public enum DataType { BIT, UINT_08, UINT_16, UINT_32, FLOAT, TIME, Unhandled }

	public enum EControllerType { MegaFBCPU32, Mega12 }

	public enum RegType { Const, Input, Output, Variable }
}
