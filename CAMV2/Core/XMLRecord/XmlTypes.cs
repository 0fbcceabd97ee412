/*
 * Defines the object graph that XmlSerializer maps to and from one snapshot file of hardware
 * readings. A GraphXMLStructure is the root, written as a File element. It holds a single TimeNow,
 * whose timestamp fields become attributes and whose hardware groups become child elements built
 * from the classes below. Properties marked XmlAttribute are written as attributes of their
 * owner's element, and unmarked properties become child elements named after the property. No type
 * here has logic, so the XML shape follows directly from property names, types and attributes.
 */
namespace CAMV2.Core.XMLRecord
{

    /// <summary>
    /// XmlRoot fixes the document element name as File, and XmlType gives its schema type the same
    /// name. Renaming the class leaves the file format unchanged, but renaming any property changes
    /// the XML names, so existing files would no longer fill it.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("File")]
    [System.Xml.Serialization.XmlTypeAttribute("File")]
    public class GraphXMLStructure
    {
        /// <summary>
        /// Written as a NowTime child element. When null, XmlSerializer omits it, and reading a
        /// file without it leaves the property null.
        /// </summary>
        public TimeNow NowTime { get; set; }
    }

    /// <summary>
    /// Carries the snapshot time as six integer attributes and all hardware data as child elements,
    /// so one NowTime element holds a complete sample. Each int is written in invariant form, for
    /// example Month 3 becomes Month="3", and nothing here checks that the six values form a valid
    /// date.
    /// </summary>
    public class TimeNow
    {
        [System.Xml.Serialization.XmlAttribute]
        public int Year { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Month { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Day { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Hour { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Minute { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Second { get; set; }

        /// <summary>
        /// An array of a class becomes a wrapper element named after the property, with one child
        /// per item named after the item type. For example, two entries give a Cpus element
        /// containing two Cpu elements. An empty array writes an empty wrapper, and a null one
        /// writes nothing.
        /// </summary>
        public Cpu[] Cpus { get; set; }

        public Gpu[] Gpus { get; set; }

        public MainBoard Mainboard { get; set; }

        public Ram Ram { get; set; }

        public Net NetWork { get; set; }

        public HDD[] Hdds { get; set; }

        public Disk[] Disks { get; set; }

        /// <summary>
        /// The five TopApps arrays use the same wrapper layout, each under its own property name,
        /// so they stay separate in the file even though they share one item type.
        /// </summary>
        public TopApps[] CpuTopApp { get; set; }
        public TopApps[] GpuTopApp { get; set; }
        public TopApps[] RamTopApp { get; set; }
        public TopApps[] NetTopApp { get; set; }
        public TopApps[] HddTopApp { get; set; }

        public OtherData Others { get; set; }
    }

    public class OtherData
    {
        [System.Xml.Serialization.XmlAttribute]
        public double CpuMaxClock { get; set; }
        /// <summary>
        /// A double array marked XmlAttribute is written as one attribute whose value lists the
        /// entries separated by spaces. For example, {1500, 1750.5} becomes GpuCoreClock="1500
        /// 1750.5". These GPU arrays are independent, and nothing in these types ties their lengths
        /// to Gpus.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuCoreClock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuMemoryClock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuShaderClock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuMemoryControlLoad { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuMemoryLoad { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] GpuVideoEngineLoad { get; set; }

        /// <summary>
        /// Plain doubles are always written, so a value that was never set appears as 0 rather than
        /// being left out.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double RamUsedMemory { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double RamAvailableMemory { get; set; }

        /// <summary>
        /// String attributes are left out of the file when null and read back as null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HostName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string HostIp { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string PublicIp { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MacAddress { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string SubNetMask { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string OsVersion { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string RegionName { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string CpuCodeName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CpuThermalDesignPower { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CpuPackage { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CpuManufacturingProcess { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CpuCoreVoltage { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CpuBusSpeed { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Multiplier { get; set; }
        
    }

    /// <summary>
    /// Each item is one element inside the Cpus wrapper. BaseClock lacks XmlAttribute, so it is
    /// written as a nested BaseClock element, not as an attribute.
    /// </summary>
    public class Cpu
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Temperature { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Load { get; set; }
        /// <summary>
        /// Fans uses the same space-separated list form, one number per entry.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double[] Fans { get; set; }
        
        public string BaseClock { get; set; }
        
    }

    public class Gpu
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ReferenceName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Temperature { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Load { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] Fans { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BooseCoreClock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MaxCoreClock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MaxMemoryCock { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MemorySize { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MemoryBandwidth { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BiosVersion { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string DriverVersion { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Shaders { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Manufacturer { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string PixelRate { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string TextureRate { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string MemoryType { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string TDP { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Technology { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BusWidth { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CodeName { get; set; }
        /// <summary>
        /// A bool attribute is written as true or false, and it must read back in that lowercase
        /// form.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool SLI_CrossFire { get; set; }

    }


    /// <summary>
    /// Written as the single Mainboard child element, which mixes arrays of readings with
    /// descriptive text.
    /// </summary>
    public class MainBoard
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] Temperature { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double VBat { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double[] Fans { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ChipSet { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string SouthBridge { get; set; }
        /// <summary>
        /// VoltageName and VoltageValue are two separate space-separated lists, and nothing in
        /// these types ties their lengths or order together. An entry that contains a space reads
        /// back as more than one entry.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string[] VoltageName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string[] VoltageValue { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BIOSVendor { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BIOSVersion { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string BIOSDate { get; set; }

    }

    /// <summary>
    /// A single record rather than an array, so one Ram element describes the memory as a whole.
    /// Slot and Capicity are doubles, while the timing values and Frequency are kept as text.
    /// </summary>
    public class Ram
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Type { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Slot { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Capicity { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Load { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CASLatency { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RASToCASDelay { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RASPrecharge { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string TRAS { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Frequency { get; set; }
      
    }

    /// <summary>
    /// Both values are plain doubles, so they are always written and appear as 0 when unset.
    /// </summary>
    public class Net
    {
        [System.Xml.Serialization.XmlAttribute]
        public double Upload { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Download { get; set; }
    }
}
