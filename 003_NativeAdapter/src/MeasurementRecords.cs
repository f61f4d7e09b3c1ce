/*
 * Gives managed code access to native measurement records by holding raw pointers into unmanaged
 * memory instead of copying the data. The small data classes read and write a float directly at
 * the start of the struct they point to, so a write through one of them changes the native record
 * at once. The record classes group these data wrappers and the validity-flag wrappers behind
 * read-only properties. Each also hands back its own native address through GetDataAddress. The
 * pointed-to memory must stay alive and unmoved for as long as any wrapper over it is used.
 */
using System;
using System.Collections.Generic;

namespace NativeAdapter
{
	/// <summary>
	/// Holds nothing but the pointer, so two wrappers built over the same address see each other's
	/// writes immediately.
	/// </summary>
	public class NetBWCommonRecordData
	{
		//unmanaged 메모리를 다루다보니... managed 객체생성시 
		//메모리참조가 끊긴 경우를 대비해 nesting managed member를 피해야 할듯..
		//현재는 unmanaged memory에 대한 alias일뿐이므로, Garbage Collector에 의한 
		//memory relocation이 발생하지는 않음.
		
		private unsafe _BWRecordData* recordDataPtr;
		
		public unsafe NetBWCommonRecordData(_BWRecordData* ptr)
		{
			recordDataPtr = ptr;
		}
		
		
		/// <summary>
		/// Reads the first four bytes at recordDataPtr as a float, whatever fields the native
		/// struct declares. The setter stores straight into native memory with no range check.
		/// </summary>
		public unsafe float value
		{
			set
			{
			   *((float*)recordDataPtr) = value;
			}
			get
			{
				return *((float*) recordDataPtr);
			}
		}
	}
	
	public class NetBWSexAgeRecordData
	{
		private unsafe _BWSexAgeRecordData* recordDataPtr;
		
		public unsafe NetBWSexAgeRecordData(_BWSexAgeRecordData* ptr)
		{
			recordDataPtr = ptr;
		}
		
		/// <summary>
		/// Uses the same leading float position as NetBWCommonRecordData.value, reached through the
		/// sex-age struct pointer instead.
		/// </summary>
		public unsafe float sex
		{
			set
			{
			   *((float*)recordDataPtr) = value;
			}
			get
			{
				return *((float*) recordDataPtr);
			}
		}
	}
	
	public class NetBWSmrRecordData
	{
		private unsafe _BWSmrRecordData* recordDataPtr;
		
		public unsafe NetBWSmrRecordData(_BWSmrRecordData* ptr)
		{
			recordDataPtr = ptr;
		}
		
		public unsafe float value1
		{
			set
			{
			   
			}
			// Reads the float at offset zero of the struct that recordDataPtr points to.
			get
			{
				return *((float*) recordDataPtr);
			}
		}
		
		public float value2
		{
			set
			{
			   
			}
		}
		
		public float value3
		{
			set
			{
			   
			}
		}
		
		public float value4
		{
			set
			{
			   
			}
		}
	}
	
	/// <summary>
	/// The Bw properties return the stored wrapper references themselves, so every caller shares
	/// one wrapper and, through it, one native float.
	/// </summary>
	public class NetBWRecord
	{

		private unsafe BWRecord* pValuePtr = null;
		
		NetBWValidFlag valid_Flag;	// valid_flag
		NetBWCommonRecordData weight;		// weight
		NetBWCommonRecordData height;	// height
		NetBWCommonRecordData BMI;	// BMI
		NetBWCommonRecordData bodyFat;	// bodyFat
		NetBWCommonRecordData BME;	// BME
		NetBWCommonRecordData VF;	// VF
		NetBWCommonRecordData PA;	// PA
		NetBWSmrRecordData SMR;	// SMR
		NetBWSexAgeRecordData SexAge;	// SexAge
		NetBWCommonRecordData area;	// area
		
		public NetBWCommonRecordData BwWeight{ get{ return weight;} }
		public NetBWCommonRecordData BwHeight{ get{ return height;} }
		public NetBWCommonRecordData BwBMI{ get{ return BMI;} }
		public NetBWCommonRecordData BwBodyFat{ get{ return bodyFat;} }
		public NetBWCommonRecordData BwBME{ get{ return BME;} }
		public NetBWCommonRecordData BwVF{ get{ return VF;} }
		public NetBWCommonRecordData BwPA{ get{ return PA;} }
		public NetBWCommonRecordData BwArea{ get{ return area;} }
		
		public NetBWSmrRecordData BwSMR{ get{ return SMR;} }
		public NetBWSexAgeRecordData BwSexAge{ get{ return SexAge;} }
		public NetBWValidFlag ValidFlag{ get{ return valid_Flag;} }

		/// <summary>
		/// Returns the raw record pointer as it is held; the field starts out null.
		/// </summary>
		public unsafe BWRecord* GetDataAddress()
		{
			return pValuePtr;
		}
	}
	
	public class NetTMItem
	{
		public NetDsFU8U16 BodyTemp;
		private Enum bodyTempType;
		private NetDsFU8U16 bodyTemp;
		/// <summary>
		/// Public, static and not readonly, so any code can change this value for every user of the
		/// class at once.
		/// </summary>
		static public int MaxItemCount = 9;

		public Enum TempType
		{
			get
			{
				return bodyTempType;
			}
			private set
			{
				
			}
		}

		public NetDsFU8U16  TempData
		{
			get
			{
				return bodyTemp;
			}
			private set
			{
				
			}
		}

		/// <summary>
		/// Stores the type and the reading that TempType and TempData later return; neither is
		/// checked here.
		/// </summary>
		public NetTMItem(Enum tempType, NetDsFU8U16 tempValue)
		{
			bodyTempType = tempType;
			bodyTemp = tempValue;
		}
	}

	public class NetTMRecord
	{
		private unsafe TMRecord* dataPtr;
		private List<NetTMItem> dataList;

		/// <summary>
		/// Returns the record's own list instance, so adding or removing items through it changes
		/// this record.
		/// </summary>
		public List<NetTMItem> DataList
		{
			get
			{
				return dataList;
			}
		}

		public unsafe TMRecord* GetDataAddress()
		{
			return dataPtr;
		}
	}
	
	public class NetGMRecord
	{

		private unsafe _GMRecord* pValuePtr;
		
		NetGMValidFlag valid_Flag;
		NetDsFU8U16 bloodGlucose;
		NetDsFU8U16 hbA1c;
		NetDsFFU8U16 contextExercise;
		NetDsU16FU8U16 contextMedication;
		NetDsU16FU8U16 contextCarbo;

		public NetGMValidFlag ValidFlag
		{
			get
			{
				return valid_Flag;
			}
		}

		public NetDsFU8U16 BloodGlucose
		{
			get
			{
				return bloodGlucose;
			}
		}

		public NetDsFU8U16 HbA1c
		{
			get
			{
				return hbA1c;
			}
		}

		public NetDsFFU8U16 ContextExercise
		{
			get
			{
				return contextExercise;
			}
		}

		public NetDsU16FU8U16 ContextMedication
		{
			get
			{
				return contextMedication;
			}
		}
		
		public NetDsU16FU8U16 ContextCarbo
		{
			get
			{
				return contextCarbo;
			}
		}

		public unsafe _GMRecord* GetDataAddress()
		{
			return pValuePtr;
		}
	}

	/// <summary>
	/// Every measurement field is public and can be replaced by callers; only dataPtr stays
	/// private, reachable through GetDataAddress.
	/// </summary>
	public class NetCFData
	{
		public NetCFValidFlag validFlags;
		public NetDsU16FFU8U16 ActivityTime;
		public NetDsCaU8 ProgramIdentifier;
		public NetDsFFU8U16 AscentTimeDistance;
		public NetDsFFU8U16 DescentTimeDistance;
		public NetDsU16FU8U16 Speed;
		public NetDsU16FU8U16 Cadence;
		public NetDsU16FU8U16 Incline;
		public NetDsU16FU8U16 HeartRate;
		public NetDsU16FU8U16 Power;
		public NetDsU16FU8U16 Resistance;
		public NetDsU16FU8U16 BreathingRate;
		public NetDsStrideLength StrideLength;
		public NetDsFU8U16 MaxUserHeartRate;
		public NetDsFU8U16 AltitudeGain;
		public NetDsFU8U16 AltitudeLoss;
		public NetDsFU8U16 Altitude;
		public NetDsFU8U16 Distance;
		public NetDsFU8U16 DistanceStep;
		public NetDsFU8U16 Latitude;
		public NetDsFU8U16 Longitude;
		public NetDsFU8U16 Slopes;
		public NetDsFU8U16 EnergyExpended;
		public NetDsFU8U16 CaloriesIngested;
		public NetDsFU8U16 CarbohydrateIngested;
		public NetDsFU8U16 SusPhysActThreshold;
		public NetDsFU8U16 ActivityIntensity;
		public NetDsFU8U16 BodyWeight;
		public NetDsFU8U16 Height;
		public NetDsFU8U16 Age;
		public NetDsFU8U16 ValidSteps;
		public NetDsFU8U16 FatBurning;
		public NetDsFaU8U16 GroupSteps;
		
		private unsafe _CF_DATA* dataPtr;
		
		
		public unsafe _CF_DATA* GetDataAddress()
		{
			return dataPtr;
		}
	}
	
	public class NetPORecord
	{

		private unsafe _PORecord* dataPtr;
		
		NetPOValidFlag valid_Flag;
		NetDsFU8U16 spO2;
		NetDsFU8U16 pulseRate;

		/// <summary>
		/// Builds a new wrapper on every call by casting the record's start address to a flag
		/// pointer. The wrappers differ, but all of them read the same native int.
		/// </summary>
		public unsafe NetPOValidFlag ValidFlag
		{
			get
			{
				return new NetPOValidFlag((_PO_VALID_FLAG*)dataPtr);
			}
		}

		public unsafe _PORecord* GetDataAddress()
		{
			return dataPtr;
		}
	}

}
