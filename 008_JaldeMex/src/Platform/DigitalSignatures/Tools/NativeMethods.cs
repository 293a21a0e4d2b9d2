namespace JaldeMex.Platform.DigitalSignatures.Tools
{
    /// <summary>
    /// Defines the memory allocation method.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem,
    }

    /////////////////////////////////////////
    // Revocation Checking Flags
    //
    // Specifies which state to check for revocation
    /////////////////////////////////////////
    internal enum RevocationCheckFlags
    {
        None = 0x00000000,          // WTD_REVOCATION_CHECK_NONE
        WholeChain = 0x00000001,    // WTD_REVOCATION_CHECK_CHAIN
    }

    /////////////////////////////////////////
    // State Actions
    //
    // Defines what action for verification
    /////////////////////////////////////////
    internal enum StateAction
    {
        Ignore = 0x00000000,    // WTD_STATEACTION_IGNORE
        Verify = 0x00000001,    // WTD_STATEACTION_VERIFY
        Close = 0x00000002,    // WTD_STATEACTION_CLOSE
        AutoCache = 0x00000003,    // WTD_STATEACTION_AUTO_CACHE
        AutoCacheFlush = 0x00000004,    // WTD_STATEACTION_AUTO_CACHE_FLUSH
    }

    internal enum UIContext
    {
        Execute = 0,
        Install = 1
    }

    /////////////////////////////////////////
    // Choice of user interface
    //
    // Defines whether Win32 user interface used or not
    /////////////////////////////////////////
    internal enum UiChoice
    {
        All = 1,    // WTD_UI_ALL
        NoUI = 2,   // WTD_UI_NONE
        NoBad = 3,   // WTD_UI_NOBAD
        NoGood = 4,   // WTD_UI_NOGOOD
    }

    /////////////////////////////////////////
    // Union choice
    //
    // Defines which verification operation is requested
    /////////////////////////////////////////
    internal enum UnionChoice
    {
        File = 1,       // WTD_CHOICE_FILE
        Catalog = 2,    // WTD_CHOICE_CATALOG
        Blob = 3,    // WTD_CHOICE_BLOB
        Signer = 4,    // WTD_CHOICE_SIGNER
        Cert = 5,    // WTD_CHOICE_CERT
    }
}
