/*
 * Reads per-measurement validity bits from native flag words without copying them. Each wrapper
 * keeps a pointer to a flag struct, and each boolean getter reads the first four bytes at that
 * pointer as an int and tests one bit mask. Because every read goes back to native memory, a
 * getter reflects whatever the native side holds at the moment of the call, so the pointer must
 * stay valid for the wrapper's whole lifetime. NetGMValidFlag is the only class here that can also
 * overwrite the whole word. Record classes such as NetPORecord build these wrappers by casting
 * their own record pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
	/// <summary>
	/// Covers bits 0 to 9 of the weight-scale flag word. For example, a word of 0x00000005 makes
	/// weight and BMI true and height false.
	/// </summary>
	public class NetBWValidFlag : IDisposable
	{
		private unsafe _BW_VALID_FLAG *valid_flag_ptr;
		
		/// <summary>
		/// Keeps the pointer without reading it, so nothing at the address is touched until a
		/// getter runs.
		/// </summary>
		public unsafe NetBWValidFlag(_BW_VALID_FLAG* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}
		
		public void Release()
		{
		}
		
		/// <summary>
		/// Returns exactly the pointer given to the constructor, so it can be passed back to native
		/// code unchanged.
		/// </summary>
		public unsafe _BW_VALID_FLAG* GetDataAddress()
		{
			return valid_flag_ptr;
		}
		
		public unsafe bool weight
		{
			// Asks interop callers to marshal the bool return as a single byte; managed callers
			// see an ordinary bool. The same attribute sits on every getter below.
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				// Masks the word with 0x1 and compares the result to the mask, so only bit 0
				// decides the answer. A word of 0xFFFFFFFE still gives false.
				return ((*(int*)valid_flag_ptr &   0x00001) ==   0x00001);
            }
		}	// bit0

		public unsafe bool height
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
			 	return((*(int*)valid_flag_ptr & 0x00002) == 0x00002);
            }
		}	// bit1

		public unsafe bool BMI
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
			 	return( (*(int*)valid_flag_ptr & 0x00004) == 0x00004);
            }
		}	// bit2

		public unsafe bool bodyFat
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00008) == 0x00008);
            }
		}	// bit3

		public unsafe bool BME
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00010) == 0x00010);
            }
		}	// bit4

		public unsafe bool VF
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00020) == 0x00020);
            }
		}	// bit5

		public unsafe bool PA
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00040) == 0x00040);
            }
		}	// bit6

		public unsafe bool SMR
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00080) == 0x00080);
            }
		}	// bit7

		public unsafe bool area
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00100) == 0x00100);
            }
		}	// bit8

		public unsafe bool sexAge
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return( (*(int*)valid_flag_ptr & 0x00200) == 0x00200);
            }
		}	// bit9
		
        
		/// <summary>
		/// Virtual hook for subclasses; Dispose() calls it with true and then asks the runtime to
		/// skip finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Covers bits 0 to 2 of the blood-pressure flag word. A word of 0x6 reports pulseRate and
	/// measureStatus as true but bloodPressure as false.
	/// </summary>
	public class NetBPValidFlag:IDisposable
	{
		private unsafe _BP_VALID_FLAG* valid_flag_ptr;
		
		public unsafe NetBPValidFlag(_BP_VALID_FLAG* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}
		
		public void Release()
		{
		}
		
		public unsafe _BP_VALID_FLAG* GetDataAddress()
		{
			return valid_flag_ptr;
		}
		
		public unsafe bool bloodPressure
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00001) == 0x00001);
            }
		}	// bit0
        
		public unsafe bool pulseRate
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00002) == 0x00002);
            }
		}	// bit1

		public unsafe bool measureStatus
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00004) == 0x00004);
            }
		}	// bit2
        
		protected virtual void Dispose(bool disposing)
		{
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Maps 30 named bits of a 32-bit flag word. No getter reads bit 16 or bit 24, so those bits
	/// never show up through this class.
	/// </summary>
	public class NetCFValidFlag : IDisposable
	{
		private unsafe _CF_VALID_FLAG *valid_flag_ptr;
		
		public unsafe NetCFValidFlag(_CF_VALID_FLAG* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}
		
		public void Release()
		{
		}
		
		public unsafe _CF_VALID_FLAG* GetDataAddress()
		{
			return valid_flag_ptr;
		}
		
		public unsafe bool ActTime
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000001) == 0x00000001);
            }
		}// bit0
		
		public unsafe bool ProgramId
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000002) == 0x00000002);
            }
		}// bit1

		public unsafe bool AltGain
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000004) == 0x00000004);
            }
		}// bit2

		public unsafe bool AltLoss
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
            	return((*(int*)valid_flag_ptr & 0x00000008) == 0x00000008);
            }
		}// bit3

		public unsafe bool Alt
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000010) == 0x00000010);
            }
		}// bit4

		public unsafe bool Dist
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000020)== 0x00000020);
            }
		}// bit5

		public unsafe bool DistStep
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000040) == 0x00000040);
            }
		}// bit6

		public unsafe bool AscTimeDist
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000080) == 0x00000080);
				
            }
		}// bit7

		public unsafe bool DscTimeDist
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000100) == 0x00000100);
            }
		}// bit8

		public unsafe bool Latitude
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000200) == 0x00000200);
            }
		}// bit9

		public unsafe bool Longitude
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000400) == 0x00000400);
            }
		}// bit10

		public unsafe bool Slopes
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000800) == 0x00000800);
            }
		}// bit11

		public unsafe bool Speed
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00001000) == 0x00001000);
            }
		}// bit12

		public unsafe bool Cadence
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00002000) == 0x00002000);
            }
		}// bit13

		public unsafe bool Incline
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00004000) == 0x00004000);
            }
		}// bit14

		public unsafe bool HR
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00008000) == 0x00008000);
            }
		}// bit15

		/// <summary>
		/// Mask 0x00020000 is 1 shifted left by 17, one place past the bit 15 used by HR.
		/// </summary>
		public unsafe bool Power
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00020000) == 0x00020000);
            }
		}// bit17

		public unsafe bool Rsist
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00040000) == 0x00040000);
            }
		}// bit18

		public unsafe bool StrideLen
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00080000) == 0x00080000);
				
            }
		}// bit19

		public unsafe bool BrthRate
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{			
				return((*(int*)valid_flag_ptr & 0x00100000) == 0x00100000);
            }
		}// bit20

		public unsafe bool EnergyEpd
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00200000) == 0x00200000);
            }
		}// bit21

		public unsafe bool CalIngest
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00400000) == 0x00400000);
            }
		}// bit22
		
		public unsafe bool CarboIngest
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00800000) == 0x00800000);
            }
		}// bit23

		/// <summary>
		/// Mask 0x02000000 is 1 shifted left by 25.
		/// </summary>
		public unsafe bool ActIntensity
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x02000000) == 0x02000000);
            }
		}// bit25

		public unsafe bool BodyWeight
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x04000000) == 0x04000000);
            }
		}// bit26

		public unsafe bool Height
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x08000000) == 0x08000000);
            }
		}// bit27

		public unsafe bool Age
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x10000000) == 0x10000000);
				
            }
		}// bit28
	
		public unsafe bool ValidSteps
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*((int*)valid_flag_ptr) & 0x20000000) == 0x20000000);
            }
		}// bit29

		public unsafe bool FatBurning
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x40000000) == 0x40000000);
            }
		}// bit30

		public unsafe bool GroupSteps
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				// 0x80000000 is larger than int.MaxValue, so unchecked turns it into int.MinValue
				// with the same bit pattern. The test is then true exactly when the flag int is
				// negative, that is, when its top bit is set.
				return((*(int*)valid_flag_ptr & unchecked((int)0x80000000)) == unchecked((int)0x80000000));
            }
		}// bit31
		
		
        
		protected virtual void Dispose(bool disposing)
		{
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Covers bits 0 to 8 of the temperature flag word, read the same way as the classes above.
	/// </summary>
	public class NetTMValidFlag : IDisposable
	{
		private unsafe _TM_VALID_FLAGS *valid_flag_ptr;
		
		public unsafe NetTMValidFlag(_TM_VALID_FLAGS* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}
		
		public void Release()
		{
		}
		
		public unsafe _TM_VALID_FLAGS* GetDataAddress()
		{
			return valid_flag_ptr;
		}
		
		public unsafe bool bodyTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
            	return((*(int*)valid_flag_ptr & 0x00000001) == 0x00000001);
            }
		}

		public unsafe bool axillaTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000002) == 0x00000002);
            }
		}

		public unsafe bool earTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000004) == 0x00000004);
            }
		}

		public unsafe bool fingerTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000008) == 0x00000008);
            }
		}

		public unsafe bool gitTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000010) == 0x00000010);
            }
		}

		public unsafe bool oralTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				// 0x0000020 has one hex digit fewer than its neighbours but is still 0x20, which
				// is bit 5.
				return((*(int*)valid_flag_ptr & 0x0000020) == 0x0000020);
            }
		}

		public unsafe bool rectTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x0000040) == 0x0000040);
            }
		}

		public unsafe bool toeTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				 return((*(int*)valid_flag_ptr & 0x00000080) == 0x00000080);
            }
		}

		public unsafe bool tympTemp
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000100) == 0x00000100);
            }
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

	/// <summary>
	/// Covers bits 0 to 9 of the glucose flag word, plus a value property that replaces the whole
	/// word at once.
	/// </summary>
	public class NetGMValidFlag : IDisposable
	{
		private unsafe _GM_VALID_FLAG *valid_flag_ptr;
		
		public unsafe NetGMValidFlag(_GM_VALID_FLAG* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}

		public void Release()
		{
		}
		
		public unsafe _GM_VALID_FLAG* GetDataAddress()
		{
			return valid_flag_ptr;
		}

		public unsafe bool BldGlucose
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000001) == 0x00000001);
            }
		}

		public unsafe bool HbA1c
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000002) == 0x00000002);
            }
		}

		public unsafe bool CtxtExer
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{		
				return((*(int*)valid_flag_ptr & 0x00000004) == 0x00000004);
            }
		}

		public unsafe bool CtxtMedi
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000008) == 0x00000008);
            }
		}

		public unsafe bool CtxtCarbo
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
        		return((*(int*)valid_flag_ptr & 0x00000010) == 0x00000010);
            }
		}

		public unsafe bool DevStatus
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000020) == 0x00000020);
            }
		}

		public unsafe bool CtxtMeal
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				// 0x0000040 is written with one digit fewer but equals 0x40, which is bit 6.
				return((*(int*)valid_flag_ptr & 0x0000040) == 0x0000040);
            }
		}

		public unsafe bool CtxtSampLoc
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000080) == 0x00000080);
            }
		}

		public unsafe bool CtxtTester
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000100) == 0x00000100);
            }
		}

		public unsafe bool CtxtHealth
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000200) == 0x00000200);
            }
		}

		// rw
		public unsafe uint value
		{
			// Private, so only this class reads the whole word back. The cast keeps the bit
			// pattern, so an int of -1 comes back as 0xFFFFFFFF.
			private get
			{
				return (uint)(*(int*)valid_flag_ptr);
            }
			// Writes all 32 bits in one store. Assigning 0x3 sets BldGlucose and HbA1c and clears
			// every other flag. A value above int.MaxValue, such as 0x80000000, is stored as
			// int.MinValue in the default unchecked context, keeping the same bits.
			set
			{
				*((int*)valid_flag_ptr) = (int)value;
            }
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
	
	/// <summary>
	/// Covers bits 0 and 1 of the pulse-oximeter flag word. NetPORecord.ValidFlag creates a fresh
	/// instance of this class on each call, over the record's start address.
	/// </summary>
	public class NetPOValidFlag : IDisposable
	{
		private unsafe _PO_VALID_FLAG *valid_flag_ptr;
		
		public unsafe NetPOValidFlag(_PO_VALID_FLAG* flag_ptr)
		{
			valid_flag_ptr = flag_ptr;
		}

		public void Release()
		{
		}
		
		public unsafe _PO_VALID_FLAG* GetDataAddress()
		{
			return valid_flag_ptr;
		}

		public unsafe bool SpO2
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000001) == 0x00000001);
            }
		}

		public unsafe bool PulseRate
		{
			[return : MarshalAs (UnmanagedType.U1)]
			get
			{
				return((*(int*)valid_flag_ptr & 0x00000002) == 0x00000002);
            }
		}
        
		protected virtual void Dispose(bool disposing)
		{
		}
		
		/// <summary>
		/// Calls Dispose(true) before GC.SuppressFinalize, the same order used by every Dispose()
		/// in this file.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
