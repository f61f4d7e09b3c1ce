/*
 * Wraps a native blood-pressure record pointer together with a validity-flag view over it, and
 * follows the standard Dispose and finalizer pairing, so an explicit Dispose stops finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
	public class NetBloodPressureRecord:IDisposable
	{
		private unsafe BPRecord* pRecord;
		
		NetBPValidFlag net_Bp_Valid_Flag;

		public unsafe NetBloodPressureRecord(BPRecord* pRecordValue)
		{
			this.pRecord = pRecordValue;
			
			// Casting the record address to a flag pointer makes the flag wrapper read the
			// record's first int as its bit set.
			this.net_Bp_Valid_Flag = new NetBPValidFlag((_BP_VALID_FLAG*)pRecordValue);
		}
		
		

		~ NetBloodPressureRecord()
		{ Dispose(false); }
		
		public void Release()
		{
		}
		
		public NetBPValidFlag ValidFlag
		{
			get
			{
				return net_Bp_Valid_Flag;
			}
		}

		public unsafe BPRecord* GetDataAddress()
		{
			return pRecord;
		}
		
		protected virtual void Dispose(bool disposing)
		{
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
