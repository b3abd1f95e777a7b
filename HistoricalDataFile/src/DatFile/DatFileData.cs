namespace DatFile {
    using System;
    using System.Xml.Serialization;

    // XML-serializable classes of the DAT file; they follow PowerAssistant.xsd.

    /// <summary>
    ///     Root of the DAT file: one SystemData per supported system.
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable = false)]
    public class PowerAssistantData {
        [XmlElement("System")]
        public SystemData[] System { get; set; }
    }

    /// <summary>
    ///     A system: its system ids (strings) and its OperatingSystem definitions, in document order.
    /// </summary>
    [Serializable]
    public class SystemData {
        [XmlElement("Id", typeof(string))]
        [XmlElement("OperatingSystem", typeof(OperatingSystem))]
        public object[] Items { get; set; }
    }

    [Serializable]
    public class OperatingSystem {
        [XmlElement("PowerUsage")]
        public PowerUsage[] PowerUsage { get; set; }

        [XmlAttribute]
        public int processorVersion { get; set; }

        [XmlAttribute]
        public string version { get; set; }

        [XmlAttribute]
        public string servicePack { get; set; }
    }

    [Serializable]
    public class PowerUsage {
        public AeroVisuals AeroVisuals { get; set; }

        [XmlElement("Card")]
        public Card[] Card { get; set; }

        [XmlAttribute]
        public PlanName planName { get; set; }

        [XmlAttribute]
        public PowerSourceName powerSource { get; set; }

        [XmlAttribute]
        public double idleConsumption { get; set; }

        [XmlIgnore]
        public bool idleConsumptionSpecified { get; set; }
    }

    [Serializable]
    public class AeroVisuals {
        [XmlAttribute]
        public double idle { get; set; }
    }

    /// <summary>
    ///     A card and its radios; type is Single, Poly, Mono or Modal.
    /// </summary>
    [Serializable]
    public class Card {
        [XmlElement("Radio")]
        public Radio[] Radio { get; set; }

        [XmlElement("CardPowerUsage")]
        public CardPowerUsage[] CardPowerUsage { get; set; }

        [XmlAttribute]
        public string type { get; set; }
    }

    [Serializable]
    public class Radio {
        [XmlAttribute]
        public string deviceId { get; set; }

        [XmlAttribute]
        public string deviceNumber { get; set; }
    }

    /// <summary>
    ///     Idle consumption of a card while exactly the radios listed (by deviceNumber) are on.
    /// </summary>
    [Serializable]
    public class CardPowerUsage {
        [XmlElement("Radio")]
        public string[] Radio { get; set; }

        [XmlAttribute]
        public double idle { get; set; }
    }

    [Serializable]
    public enum PlanName {
        Economy,
        AC,
        DC,
        Balanced,
        HighPerformance,
        PowerSaver
    }

    [Serializable]
    public enum PowerSourceName {
        AC,
        DC
    }
} // namespace DatFile
