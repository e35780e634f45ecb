/// <summary>
/// Plain enumerations for memory-pool attributes, bus metering, monitor error levels,
/// multi-position modes, panning rules, preparation types, RTPC query scopes, channel orderings and
/// speaker panning. Several of them can be read as bit values.
/// </summary>
public enum AkMemPoolAttributes
{
    AkNoAlloc = 0,
    AkMalloc = 1,
    AkVirtualAlloc = 2,
    /// <summary>
    /// AkAllocMask (3) covers the two allocation bits, so value &amp; AkAllocMask yields AkMalloc
    /// (1), AkVirtualAlloc (2) or AkNoAlloc (0).
    /// </summary>
    AkAllocMask = 3,
    AkFixedSizeBlocksMode = 8,
    /// <summary>
    /// Shares the value 8 with AkFixedSizeBlocksMode, so masking with it yields 0 or the fixed-size
    /// mode.
    /// </summary>
    AkBlockMgmtMask = 8
}

public enum AkMeteringFlags
{
    AK_NoMetering = 0,
    AK_EnableBusMeter_Peak = 1,
    AK_EnableBusMeter_TruePeak = 2,
    AK_EnableBusMeter_RMS = 4,
    AK_EnableBusMeter_KPower = 16,
    AK_EnableBusMeter_3DMeter = 32
}

public enum AkMonitorErrorLevel
{
    ErrorLevel_Message = 1,
    ErrorLevel_Error = 2,
    /// <summary>
    /// ErrorLevel_All (3) equals ErrorLevel_Message (1) | ErrorLevel_Error (2).
    /// </summary>
    ErrorLevel_All = 3
}

public enum AkMultiPositionType
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1,
    MultiPositionType_MultiDirections = 2
}

public enum AkPanningRule
{
    AkPanningRule_Speakers = 0,
    AkPanningRule_Headphones = 1
}

public enum AkPreparationType
{
    Preparation_Load = 0,
    Preparation_Unload = 1,
    Preparation_LoadAndDecode = 2
}

public enum AkQueryRTPCValue
{
    RTPCValue_Default = 0,
    RTPCValue_Global = 1,
    RTPCValue_GameObject = 2,
    RTPCValue_PlayingID = 3,
    RTPCValue_Unavailable = 4
}

public enum AkSourceChannelOrdering
{
    SourceChannelOrdering_Standard = 0,
    SourceChannelOrdering_Film = 1,
    SourceChannelOrdering_FuMa = 2
}

public enum AkSpeakerPanningType
{
    AK_DirectSpeakerAssignment = 0,
    AK_BalanceFadeHeight = 1
}

public enum MultiPositionTypeLabel
{
    Simple_Mode = 0,
    Large_Mode = 1,
    MultiPosition_Mode = 2
}
