using System;

/// <summary>
/// Bit flags; ErrorLevel_All is 3, both levels.
/// </summary>
public enum ErrorLevel
{
	ErrorLevel_Message	= 1 << 0,
	ErrorLevel_Error	= 1 << 1,
	ErrorLevel_All	= ErrorLevel_Message | ErrorLevel_Error
}


public enum AkBusType
{
	AkBusType_Master			= 1,	// Master Bus
	AkBusType_Primary			= 2,
}

// Surround bus channel type
public enum AkChannelConfigType
{
	AK_ChannelConfigType_Anonymous 	= 0,    // Anonymous channel configuration-based busses  
	AK_ChannelConfigType_Standard		= 1,    // Standard speaker configurations (mono, 5.1, 7.1, etc.)  
	AK_ChannelConfigType_Ambisonic	= 2	    // Ambisonic busses  
}

public enum AkCurveInterpolation
{
	AkCurveInterpolation_Log3		= 0,
	AkCurveInterpolation_Sine		= 1,
	AkCurveInterpolation_Log1		= 2,
	AkCurveInterpolation_InvSCurve	= 3,
	AkCurveInterpolation_Linear		= 4,
	AkCurveInterpolation_SCurve		= 5,
	AkCurveInterpolation_Exp1		= 6,
	AkCurveInterpolation_SineRecip	= 7,
	AkCurveInterpolation_Exp3		= 8,
	/// <summary>
	/// Same value as AkCurveInterpolation_Exp3 (8); ToString or Enum.GetName on 8 may give either
	/// name.
	/// </summary>
	AkCurveInterpolation_LastFadeCurve	= 8,
	AkCurveInterpolation_Constant		= 9
};

// Memory Pool attributes
public enum AkMemPoolAttributes
{
	AkNoAlloc				= 0,              // no attributes
	AkMalloc				= 1 << 0,         // Use malloc and free
	AkVirtualAlloc			= 1 << 1,         // Use VirtualAlloc and VirtualFree
	/// <summary>
	/// Mask of bits 0 and 1 (3): ANDing attributes with it leaves the allocator choice, AkMalloc or
	/// AkVirtualAlloc.
	/// </summary>
	AkAllocMask				= 3,      // Allocator method mask
	AkFixedSizeBlocksMode	= 1 << 3,     // Heap contains memory blocks of fixed size
	/// <summary>
	/// Same value as AkFixedSizeBlocksMode (8), so masking with it tests that one bit.
	/// </summary>
	AkBlockMgmtMask			= 1 << 3,    // Blocks management method mask
};

public enum AkPositionSourceType
{
	AkUserDef 				= 0,             // Position is user-defined
	AkGameDef				= 1,              // Position uses game object's
};


// Sound engine sound playback quality settings
public enum AkSoundQuality
{
	AkSoundQuality_High				= 0,		// High sound quality
	AkSoundQuality_Low				= 1,		// Low sound quality
};

public enum AkPannerType
{
	Ak2D = 0,
	Ak3D
};

public enum AkPanningRule
{
	AkPanningRule_Speakers			= 0,		// Direct panning to the speakers
	AkPanningRule_Headphones		= 1,		// Using stereo headphones
};

public enum AkAudioOutputType
{
	/// <summary>
	/// Single-bit values: MergeToMain 16, Main 32, Secondary 64; NumOutputs is 128.
	/// </summary>
	AkOutput_Main			= (1 << 5),         // Main output
	AkOutput_Secondary		= (1 << 6),			// Secondary output
	AkOutput_MergeToMain	= (1 << 4),			// Merge to main
	AkOutput_Dummy			= (1 << 3),         // No playback
	AkOutput_NumOutputs	    = (1 << 7),			// Number of output types
};

public enum AkAudioAPI
{
	AkAPI_XAudio2      = (1 << 0),
	AkAPI_DirectSound  = (1 << 1),
	AkAPI_Wasapi       = (1 << 2),
	/// <summary>
	/// Value 7, the three single-bit APIs combined.
	/// </summary>
	AkAPI_Default      = AkAPI_Wasapi | AkAPI_XAudio2 | AkAPI_DirectSound,
    /// <summary>
    /// Value 8, outside AkAPI_Default.
    /// </summary>
    AkAPI_Dummy		=  (1 << 3)  //No sound
};

public enum AkConnectionType
{
	ConnectionType_Direct			= 0x0000,	// Connect to output
	ConnectionType_GameDefSend		= 0x0001,	// Connect to aux bus with the Game Defined Send mechanism
	ConnectionType_UserDefSend		= 0x0002,	// Connect to aux bus with the User Defined Send mechanism
	ConnectionType_CrossDeviceSend	= 0x0004,
}

public enum DynamicSequenceType
{
	DynamicSequenceType_SampleAccurate		= 0,
	DynamicSequenceType_NormalTransition	= 1
};

// Channel ordering
public enum AkChannelOrdering
{
	ChannelOrdering_Standard	= 0,	// Standard SMPTE ordering
	ChannelOrdering_RunTime		= 1		// Runtime order provided by the user
};

public enum AkMeteringFlags
{
	AK_NoMetering					= 0,	// No metering enabled
	AK_EnableBusMeter_Peak			= (1 << 0),	// Enable peak values for all buses
	AK_EnableBusMeter_TruePeak		= (1 << 1), // Enable dB true peak values for source and all buses
	AK_EnableBusMeter_RMS			= (1 << 2),	// Enable RMS values for all buses
	AK_EnableBusMeter_KPower		= (1 << 4),	// Enable K-Weighted power for all buses
};

public enum AkBankContent
{
	AkBankContent_StructureOnly = 0,	// Only the bank structure section
	AkBankContent_All = 1				// The whole bank is loaded into memory
};

public enum AkNodeType
{
	AkNodeType_Default = 0,	// A Sound
	AkNodeType_Bus = 1		// A bus
}

public enum AkGroupType
{
	AkGroupType_Switch = 0,
	AkGroupType_State = 1
};

public enum AkActionOnEventType
{
	AkActionOnEventType_Stop = 0,
	AkActionOnEventType_Pause = 1,
	AkActionOnEventType_Resume = 2,
	AkActionOnEventType_Break = 3,
	AkActionOnEventType_ReleaseEnvelope = 4
};


public enum AkUnsupportedCallbackType
{
	AK_SpeakerVolumeMatrix			= (1 << 4),

	/// <summary>
	/// Bits 8 to 14 together, 0x7F00.
	/// </summary>
	AK_MusicSyncAll = (1 << 8) | (1 << 9) | (1 << 10) | (1 << 11) | (1 << 12) | (1 << 13) | (1 << 14),

	/// <summary>
	/// Covers bits 0 to 19; the flags at bit 20 and above lie outside it.
	/// </summary>
	AK_CallbackBits = 0xFFFFF, // Supported bits.

	AK_EnableGetSourcePlayPosition	= (1 << 20),
	AK_EnableGetMusicPlayPosition	= (1 << 21),
	AK_EnableGetSourceStreamBuffering = (1 << 22),

	AK_Monitoring = (1 << 29),  // Monitoring message Notification callback
	AK_Bank = (1 << 30),  // Bank unload notification callback 
	/// <summary>
	/// Also sets bit 29, the AK_Monitoring bit, so a test for AK_Monitoring matches this value too.
	/// </summary>
	AK_AudioInterruption = (1 << 25) | (1 << 29),
};
