/*
 * Declares the PLC access contract: bit, word and double-word reads and writes, each addressed by
 * an offset, a device kind and an input/output flag, with bit reads defaulting to device B and
 * word reads to W. It also declares a wait on a latched update pointer and cycle, and enums for
 * the network type, numeric error codes and memory-map file format.
 */
using System;

using Aurora;
using Aurora.Api;
using static Aurora.Api.Logger;

namespace AuroraPLC
{
	public interface IPLCBase
	{
		(int rtn, bool value) ReadBit(int addrOffset, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.B, bool isInput = true);
		(int retVal, int value) ReadDWord(int addrOffset, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W, bool isInput = true);

		int WriteBit(int addrOffset, bool onOff, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.B, bool isOutput = true);
		int WriteWord(int addrOffset, short shData, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W, bool isOutput = true);
		int WriteDWord(int addrOffset, int iVal, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W, bool isOutput = true);

		/// <summary>
		/// Takes a pointer and a cycle of the same types as the two latch properties below, reports
		/// the time waited through elapsedMS and defaults to a 1000 ms timeout.
		/// </summary>
		bool WaitWriteWordUpdate(UInt16 latchedUpdatePointer, UInt64 latchedUpdateCycle, out int elapsedMS, int timeOutMS = 1000);

		UInt16 LatchForUpdatePointer { get; }
		UInt64 LatchForUpdateCycle { get; }
	}

	public enum ePLCNetType
	{
		MelsecNet = 0,
		MXComponent
	}

	public enum ePLCErrCode
	{
		OK = 0,
		/// <summary>
		/// Codes are grouped by range: 10000s for memory-map parsing, 10100s for API size checks,
		/// 10200s for motion target limits.
		/// </summary>
		MemMapPaser_InValid_StartAddress = 10000,
		MemMapPaser_InValid_EndAddress = 10001,
		MemMapPaser_InValid_MemorySize = 10002,
		MemMapPaser_BitInput_LoadFail = 10003,
		MemMapPaser_BitOutput_LoadFail = 10004,
		MemMapPaser_WordInput_LoadFail = 10005,
		MemMapPaser_WordOutput_LoadFail = 10006,
		MemMapPaser_SettingAlarm_LoadFail = 10007,
		MemMapPaser_Fail = 10008,

		API_Read_InvalidSize = 10100,
		API_Write_InvalidSize = 10101,

		Motion_TargetPosNLimit = 10200,
		Motion_TargetPosPLimit = 10201,
	}

	public enum PLCMMapFileType { CSV, EXCEL }
}
