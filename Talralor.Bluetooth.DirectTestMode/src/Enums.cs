namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// How the device is spoken to. The callers spell the same protocol in several ways; those spellings have equal values.
    /// </summary>
    public enum Protocol
    {
        /// <summary>HCI LE test commands over the HCI UART transport (H4).</summary>
        Hci = 0,
        H4 = Hci,
        HciLe = Hci,

        /// <summary>HCI LE test commands over the interface's standard HCI transport (USB, or UART on a COM port).</summary>
        ChStandard = 1,
        CustomSpecific = ChStandard,
        HCI_DTM = ChStandard,

        /// <summary>The two-wire UART test interface of the Core specification (16-bit command and event words).</summary>
        ThreeWire = 2,
        TFP = ThreeWire,

        /// <summary>The HID RF tester, which relays the two-wire command words to the device on its DTM cable.</summary>
        ChCd = 3,
        Three = ChCd,

        /// <summary>HCI over UART in the CSR H4 flavour.</summary>
        ChH4 = 4,

        /// <summary>HCI over UART with CSR's H4 deep-sleep framing.</summary>
        ChH4ds = 5,

        /// <summary>HCI over UART, CSR controller.</summary>
        Csr = 6,

        /// <summary>HCI over UART, Silicon Labs controller.</summary>
        Silabs = 7,
    }

    /// <summary>
    /// Version of the test specification the device follows; later versions compare greater.
    /// </summary>
    public enum Specification
    {
        Specification10 = 10,
        V1_1 = 11,
        Specification20 = 20,
        V2 = Specification20,
        Specification21 = 21,
        V3_0 = 30,
        Bluetooth35 = 35,
        Bluetooth40 = 40,
        Bluetooth50 = 50,
    }

    /// <summary>
    /// Core specification levels, on the scale of <see cref="Specification"/>: from Core30 on the payload may be up to
    /// 251 bytes, from Core40 on the PHY can be chosen.
    /// </summary>
    public enum CoreSpecification
    {
        Core30 = 30,
        Core40 = 40,
    }

    /// <summary>
    /// Test packet payload, valued as the Core specification's payload codes (in transmission order).
    /// </summary>
    public enum BitPattern
    {
        Prbs9 = 0,
        PRBS9 = Prbs9,
        PseudoRandomBitSequence9 = Prbs9,
        Pseudorandom = Prbs9,

        Pattern11110000 = 1,
        Hex0F = Pattern11110000,
        Alternating11110000 = Pattern11110000,

        Pattern10101010 = 2,
        Hex55 = Pattern10101010,
        Alt8 = Pattern10101010,

        /// <summary>The fourth code of the two-bit packet type field.</summary>
        Pattern11001100 = 3,

        Ones8 = 4,
        HexFF = Ones8,

        Zeros8 = 5,

        Alternating00001111 = Hex0F,

        Alternating01 = Hex55,
    }

    /// <summary>
    /// Test PHY, valued as the Core specification's PHY codes (0 is reserved).
    /// </summary>
    public enum Phy
    {
        RFU = 0,

        Phy1M = 1,
        LE1MBitsS1s1 = Phy1M,
        OnePhy1M = Phy1M,
        Low = Phy1M,

        Phy2M = 2,
        LE2MBitsS1s = Phy2M,
        OnePhy2M = Phy2M,
        High2 = Phy2M,

        CodedS8 = 3,
        OnePhyS8 = CodedS8,
        High3 = CodedS8,

        CodedS2 = 4,
        OnePhyS2 = CodedS2,

        /// <summary>LE 2M with the stable modulation index.</summary>
        Phy2mStable = 5,
    }
}
