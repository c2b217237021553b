namespace TS_Factory_Settings
{
    public enum AttachmentInfo
    {
        CL = 0,

        BL = 1,

        RBB = 2,

        BB = 3,

        UV = 4,

        UPS = 5,

        CS = 6,

        NAS = 7,

        HSPL = 8,

        EA = 9,

        DPA = 10,

        ESDTMO = 11,

        PCC = 12,

        IOA = 13,

        YC = 14,

        ASC = 15,

        PIOA = 16,

        PEA = 17,

        BIOM = 18,

        ESC = 19,

        MB = 20,

        FMB = 21,

        TMM = 22,

        DMT = 23,

        DMET = 24,

        CET = 25,

        CMS = 26,

        UD = 27,

        MLD_10 = 28,

        UNKNOWN = 29,
    }

    public enum AttachmentType
    {
        Mechanical,

        Electronic,
        UNKNOWN = 2,
    }

    public enum E_ControlType
    {
        Label,
        TextBox,
        ComboBox,
        ListView,
        CheckedListView,
        CheckBox,
    }

    public enum E_Hardware_Type
    {
        Touch_Monitor,
        Main_Monitor,
        Second_Monitor,
        QLINK_NAS,
        UPC,
        USB_Dongle,
    }
}
