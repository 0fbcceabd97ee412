using System;
using OpenHardwareMonitor.Hardware;
using System.Diagnostics;//Using Code Model 3
using System.Collections.Generic;//List
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Reads hardware data through OpenHardwareMonitor and WMI into a flat string list, and looks
    /// values up in that list by the tags it writes. Every method here reports exceptions to
    /// ErrorXMLProcess instead of throwing them.
    /// </summary>
    public class HardwareData
    {
        /// <summary>
        /// Provide function to get Ram count number.
        /// </summary>
        /// <returns></returns>
        // Reference:http://*.com/questions/2574101/get-memory-sticks-info
        public int RamCount()
        {
            // Adds one for each Win32_PhysicalMemory instance that has a DeviceLocator property,
            // which gives one count per memory module WMI reports.
            int RamCount = 0;
            // If the WMI query fails, the count gathered so far is returned, and that is 0 if
            // nothing was read.
            try
            {
                ManagementScope oMs = new ManagementScope();
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM  Win32_PhysicalMemory");
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery))
                using (ManagementObjectCollection oCollection = oSearcher.Get())
                {
                    foreach (ManagementObject obj in oCollection)
                    {
                        foreach (PropertyData pd in obj.Properties)
                        {
                            if (pd.Name == "DeviceLocator")
                            {
                                RamCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return RamCount;
        }//End of RamCount
        /// <summary>
        /// Provide a function to set all Process's name and main window title to string array.
        /// </summary>
        /// <param name="_processName"> The param which you want to save process main window name.</param>
        /// <param name="_mainTitle">The param which you want to save process main window title.</param>
        /// <param name="_processlist">The param which you want to save process that you have found by system.</param>
        public void GetProcessName(string[] _processName, string[] _mainTitle, Process[] _processlist)
        {
            // Callers size both arrays. If there are more windowed processes than array slots, the
            // out-of-range write lands in the catch, and the entries already filled are kept.
            try
            {
                int count = 0;                     //Count value.
                foreach (Process proc in _processlist)
                {
                    // A process with no main window has an empty title, so it is skipped and takes
                    // no slot. This keeps the filled entries packed from index 0.
                    if (proc.MainWindowTitle != "")
                    {
                        _processName[count] = proc.ProcessName;      //Get Process name and assign it in processName's array.
                        _mainTitle[count] = proc.MainWindowTitle;    //Get Process main window title and assign it in procssMainTitle's array.
                        count++;                                      //If the process have main window title, count +1.
                    }
                }
            }
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
        }//End of GetProcessName

        /// <summary>
        /// Provide a function to get all disk drive count.
        /// </summary>
        /// <returns></returns>
        public int DiskCounts()
        {
            int DiskC = 0;
            foreach (DriveInfo s in DriveInfo.GetDrives())
            {
                // DriveFormat throws on drives that are not ready, so each drive gets its own try,
                // and a throwing drive is just left out of the count.
                try
                {
                    // Counts only ready fixed drives that are not CDFS. Removable, network and
                    // optical drives are left out.
                    if (s.DriveFormat != "CDFS" && s.DriveFormat != null &&
                    s.DriveType == DriveType.Fixed && s.IsReady)
                        DiskC++;
                }
                catch { };
            }
            return DiskC;
        }//End of DiskCounts
        /// <summary>
        /// Provide a function to get all OpenHardwareMonitor's sensors data.
        /// </summary>
        /// <param name="HardwareType">Hardware's type</param>
        /// <param name="sensors">OpenHardwareMonitor's sensors.</param>
        /// <param name="list">String list to save hardware data.(Easy read)</param>
        /// <param name="numCounts">Array to save this function create number of data.</param>
        /// <param name="HWtypeTimes">The times that this HardwareType to appear.(ex GPU.)</param>
        public void SaveSensorData(string HardwareType, ISensor[] sensors, List<string> list, int[] numCounts, int HWtypeTimes)
        {
            // For each sensor, appends four entries: the name, "<SensorType>", the type, and the
            // value. For example, "CPU Core #1", "<SensorType>", "Clock", "3400". A null value is
            // written as "-1", so the value always sits 2 past the tag and 3 past the name.
            try
            {
                //For count cpu core number,fan number, clock number.
                int coreCount = 0, speedCount = 0, fanCount = 0, tempCount = 0;
                foreach (ISensor s in sensors)
                {
                    list.Add(s.Name.ToString());           //Add sensor name.
                    list.Add("<SensorType>");     //Add <SensorType> tag.
                    list.Add(s.SensorType.ToString());     //Add Sensor Type.
                    if (s.Value == null)
                        list.Add("-1");      // if Value is null, set -1.
                    else
                        list.Add(s.Value.ToString());     //Add sensor value.
                    // "CPU Core #" is 10 characters, so Remove(0, 10) leaves the core number. For
                    // example, "CPU Core #4" gives 4. A name with text after the number makes
                    // int.Parse throw, and the method then stops before "<END>".
                    if (s.Name.ToString().Contains("CPU Core #"))
                    {
                        int coreNameCH = int.Parse(s.Name.ToString().Remove(0, 10).ToString());    //Get Core real number.
                        // Keeps the highest core number seen. It is used as the count when no
                        // clock sensors exist.
                        if (coreCount < coreNameCH)      // if coreNumber < corNameCH,assign corNameCH to coreNumber
                            coreCount = coreNameCH;
                    }//End of  if (s.Name.ToString().Contains("CPU Core #"))
                    if (s.SensorType.ToString() == "Clock") speedCount++;        // if SensorType = "Clock",speedCount +1.
                    if (s.SensorType.ToString() == "Temperature") tempCount++;    // if SensorType = "Temperature",tempCount +1.
                    if (s.SensorType.ToString() == "Fan") fanCount++;            // if SensorType = "Fan",fanCount +1.
                    // The CPU's "Bus Speed" clock is taken off the clock count and stored at once.
                    // Only clocks seen before it in the sensor order are counted in that stored
                    // value.
                    if (HardwareType == "CPU" && s.Name.ToString() == "Bus Speed")   // if count of clock include Bus Speed,it need - 1. In Xml file generate function, it calculate Bus Speed again.
                    {
                        speedCount--;                                           // - 1
                        numCounts[Counts.CPUcoreCount + HWtypeTimes] = speedCount;                // assign this value to numCounts.
                    }
                }//End of foreach
                // If no Bus Speed sensor set the slot, the full clock count is stored. If that is
                // still 0, the highest core number is stored instead.
                if (HardwareType == "CPU" && numCounts[Counts.CPUcoreCount + HWtypeTimes] == 0)   // if CPU SpeedCount =0,assign speedCount to numCounts.
                {
                    numCounts[Counts.CPUcoreCount + HWtypeTimes] = speedCount;
                    if (numCounts[Counts.CPUcoreCount + HWtypeTimes] == 0)
                    {                   // if even though speedCount = 0,assign coreCount to numCounts.
                        numCounts[Counts.CPUcoreCount + HWtypeTimes] = coreCount;  //Mark by code model 1.
                    }
                }
                // Layout of numCounts: 1 = SuperIO temperature count, 2 = SuperIO fan count,
                // 5/10/15 = CPU/GPU/HDD counts, 6+n = clock count of CPU n, 11+n = fan count of
                // GPU n, 16+n = fan count of HDD n. An n of 5 or more runs into the next block.
                if (HardwareType == "SuperIO")           // Assign specific value to corespond SensorType.
                {                                        // Example codemodule 2:
                    numCounts[Counts.TempratureOfMBcount] = tempCount;
                    numCounts[Counts.FanOfMBcount] = fanCount;
                }
                else if (HardwareType == "GpuNvidia" || HardwareType == "GpuAti")
                    numCounts[Counts.GPUfanCount + HWtypeTimes] = fanCount;
                else if (HardwareType == "HDD")
                    numCounts[Counts.FanOfHDDcount + HWtypeTimes] = fanCount;
                // "<END>" closes this hardware's sensor block, and the lookup methods stop their
                // sensor search at it.
                list.Add("<END>");               // Add <END> tag to the end.
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
        }//End of SaveSensorData
        /// <summary>
        /// Get all Handware Data,and save them to String List.
        /// </summary>
        /// <param name="Hardware">OpenHardwareMonitor's Hardware detect data. </param>
        /// <param name="list">Data that we want to save result.(List)</param>
        /// <param name="numCounts">Data that we want to save result.(Array num)</param>
        public void SaveHardwareData(IHardware[] Hardware, List<string> list, int[] numCounts)
        { //For count GPU,HDD,CPU.
            // Writes "<HardwareType>", type, and name, then that hardware's sensor block. The
            // Mainboard gets no block of its own, but its subhardware is still walked after it.
            try
            {
                //For count GPU,HDD,CPU.
                int cpuC = 0, gpuC = 0, hddC = 0;
                string oldHardwareName = "";
                int count = 0;                 //To decide what number mean
                string mainboardName = "";
                foreach (IHardware h in Hardware)
                {
                    try
                    {
                        // Update refreshes the sensor values. Hardware whose update throws is
                        // skipped entirely, subhardware included.
                        h.Update();                           //OpenHardwareMonitor's update.
                    }
                    catch (Exception)
                    {
                        continue;                             //Let phenom can run this api, telling phenom if there is error happened and then skip this hardware check.
                    }
                    if (h.HardwareType.ToString() == "Mainboard")
                    {
                        mainboardName = h.Name;  //For SuperIO use
                    }
                    else if (h.HardwareType.ToString() != "Mainboard")
                    {

                        if (h.HardwareType.ToString() == "SuperIO")
                        {
                            list.Add("<HardwareType>");
                            list.Add(h.HardwareType.ToString());
                            list.Add(h.Name.ToString());
                        }
                        else
                        {

                            list.Add("<HardwareType>");
                            list.Add(h.HardwareType.ToString());  // Add HardwareType string(HDD,CPU)
                            list.Add(h.Name.ToString());         // Add Hardware name.

                            if (h.HardwareType.ToString() == "HDD")
                                hddC++;
                            else if (h.HardwareType.ToString() == "CPU")
                                cpuC++;
                            else if (h.HardwareType.ToString() == "GpuAti" || h.HardwareType.ToString() == "GpuNvidia")
                                gpuC++;
                        }

                        // Decien if Hardware occur many times.
                        if (oldHardwareName != "GpuAti" && oldHardwareName != "GpuNvidia")
                        {
                            // The index n passed to SaveSensorData is the position within a run of
                            // the same type in a row. When the type changes, it resets to 0.
                            if (oldHardwareName != h.HardwareType.ToString())
                            {
                                oldHardwareName = h.HardwareType.ToString();
                                count = 0;
                            }
                            else count++;
                        }
                        else
                        {
                            // A GPU index counts up only while the first letter of the type stays
                            // the same. So a GpuNvidia straight after a GpuAti resets the count to
                            // 0, but two of the same vendor in a row count 0, 1.
                            if (oldHardwareName[0] != h.HardwareType.ToString()[0])
                            {
                                oldHardwareName = h.HardwareType.ToString();
                                count = 0;
                            }
                            else count++;
                        }

                        SaveSensorData(h.HardwareType.ToString(), h.Sensors, list, numCounts, count);  // Save Sensor data.
                    }
                    // The parent header is written again before its subhardware, so a Mainboard's
                    // SuperIO chip follows a Mainboard header. The recursive call rewrites
                    // numCounts[5], [10] and [15] with the subhardware's own totals, and the outer
                    // call writes them again afterwards.
                    if (h.SubHardware.Length > 0) // if this hardware include subHardware,get that Subhardware.
                    {
                        list.Add("<HardwareType>");
                        list.Add(h.HardwareType.ToString());
                        list.Add(h.Name.ToString());
                        SaveHardwareData(h.SubHardware, list, numCounts);

                    }//End of if
                }//End of foreach

                numCounts[Counts.CPUcount] = cpuC;
                numCounts[Counts.GPUcount] = gpuC;
                numCounts[Counts.HDDcount] = hddC;
                // If no SuperIO was found, a header with the mainboard name and no sensor block is
                // added, so lookups by name still find a SuperIO entry.
                if (!(list.Contains("SuperIO")))
                {
                    list.Add("<HardwareType>");
                    list.Add("SuperIO");
                    list.Add(mainboardName);
                }
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
        }//End of SaveHardwareData
        /// <summary>
        /// Get Hardware's sensor data.
        /// </summary>
        /// <param name="getValueList">Save all data list's list.</param>
        /// <param name="HWtype">which hardware do you want to get?</param>
        /// <param name="SensorType">Which sensor data do you want to get?</param>
        /// <param name="i">Which sensor data count order do you want to get?</param>
        /// <param name="j">Which Hardware count order do you want to get?</param>
        /// <returns></returns>
        public double GetListValue(List<string> getValueList, string HWtype, string SensorType, int i, int j)
        {
            // Returns -10000 when j or i is 0 or below, and -1 when a search fails. A missing tag
            // makes IndexOf return -1, and the next index then reads element 0, or throws, which
            // also leaves -10000 (or the last value) as the result.
            int countHWName = 0;
            string findHWname = " ";
            double getValue = -10000;
            try
            {
                // The search position carries over from one pass to the next. Each pass finds the
                // next header whose type is HWtype, so j = 2 gives the second such hardware.
                for (int k = 0; k < j; k++)
                {
                    while (findHWname != HWtype) //Find the target HardwareName until the findHWname = hardwartype.
                    {
                        countHWName = getValueList.IndexOf("<HardwareType>", countHWName);
                        findHWname = getValueList[countHWName + 1];
                        if (countHWName == -1 && findHWname != HWtype)   // if "<HardwareType>" tag is last one in list that mean search error.
                            return -1;
                        if (countHWName >= 0)
                            countHWName++;
                    }
                    if (k < j - 1)   // Only the j-th hardware of this type is searched for the sensor.
                    {
                        findHWname = " ";
                        continue;
                    }
                    int HWend = getValueList.IndexOf("<END>", countHWName);// Get the HardwareType count end position.
                    while (findHWname != SensorType)   //Find the target SensorType until the findHWname = SensorType.
                    {
                        countHWName = getValueList.IndexOf("<SensorType>", countHWName);
                        findHWname = getValueList[countHWName + 1];
                        if (countHWName > HWend || countHWName == -1)  // if <SensorType> tag is not this hardware type's tag,return error value(-1);
                            return -1;
                        if (findHWname != SensorType)
                            countHWName++;
                    }
                    // Steps over the sensors of the requested type, from the first one, until the
                    // i-th. Its value is 2 past its tag.
                    for (int w = 0; w < i; w++)    // Calculate which SensorType count.(which fan, clock,etc.)
                    {
                        if (countHWName < HWend)
                        {
                            countHWName = getValueList.IndexOf("<SensorType>", countHWName);
                            while (countHWName != -1 && countHWName < HWend && getValueList[countHWName + 1] != SensorType)   // Skip the sensors of other types.
                                countHWName = getValueList.IndexOf("<SensorType>", countHWName + 1);
                            if (countHWName > HWend || countHWName == -1)  // No i-th sensor of this type in this hardware.
                                return -1;
                            countHWName += 2;
                        }
                        else
                            return -1;
                        getValue = double.Parse(getValueList[countHWName].ToString());   // Get target hardwares's sensor value.
                    }
                }//End of outside for loop
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return getValue;
        }//End of GetListValue Method

        /// <summary>
        /// Get quaranteed spensor value from List.
        /// </summary>
        /// <param name="getValueList">Save all data list's list.</param>
        /// <param name="HWtype">which hardware do you want to get?</param>
        /// <param name="SensorType">Which sensor type data do you want to get?</param>
        /// <param name="SensorName">Which quranteed sensor name?</param>
        /// <param name="j">Which Hardware count order do you want to get?</param>
        /// <returns></returns>
        public double GetListValueLocateToName(List<string> getValueList, string HWtype, string SensorType, string SensorName, int j)
        {
            int countHWName = 0;
            string findHWname = " ";
            string findSensorName = " ";
            double getValue = -10000;
            try
            {
                // Like GetListValue, but it matches on both the sensor name (just before the tag)
                // and the sensor type, and takes the first sensor that matches.
                for (int k = 0; k < j; k++)
                {
                    while (findHWname != HWtype) //Find the target HardwareName until the findHWname = hardwartype.
                    {
                        countHWName = getValueList.IndexOf("<HardwareType>", countHWName);
                        findHWname = getValueList[countHWName + 1];
                        if (countHWName == -1 && findHWname != HWtype)   // if "<HardwareType>" tag is last one in list that mean search error.
                            return -1;
                        if (countHWName >= 0)
                            countHWName++;
                    }
                    if (k < j - 1)   // Only the j-th hardware of this type is searched for the sensor.
                    {
                        findHWname = " ";
                        continue;
                    }
                    int HWend = getValueList.IndexOf("<END>", countHWName);// Get the HardwareType count end position.
                    while (findSensorName != SensorName || findHWname != SensorType)   //Find the target SensorType until the findHWname = SensorType.
                    {
                        countHWName = getValueList.IndexOf("<SensorType>", countHWName);
                        findHWname = getValueList[countHWName + 1];
                        findSensorName = getValueList[countHWName - 1];
                        if (countHWName > HWend || countHWName == -1)  // if <SensorType> tag is not this hardware type's tag,return error value(-1);
                            return -1;
                        if (findSensorName != SensorName || findHWname != SensorType)
                            countHWName++;
                    }
                    if (countHWName < HWend)
                    {
                        countHWName = getValueList.IndexOf("<SensorType>", countHWName);
                        countHWName += 2;
                    }
                    else
                        return -1;
                    getValue = double.Parse(getValueList[countHWName].ToString());   // Get target hardwares's sensor value.
                }//End of outside for loop
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return getValue;
        }//End of GetListValueLocateSensorName

        /// <summary>
        /// Get quaranteed sensor value from list just by sensor name.
        /// </summary>
        /// <param name="getValueList">Save all data list's list.</param>
        /// <param name="SensorName">Which quranteed sensor name?</param>
        /// <param name="j">Which Hardware count order do you want to get?</param>
        /// <returns></returns>
        public double GetListValueJustSensorName(List<string> getValueList, string SensorName, int j)
        {
            int countHWName = 0;
            double getValue = -1;
            try
            {
                // Each pass searches on past the match of the pass before, so the j-th match
                // gives the value, and -1 if there is none. The value is 3 past the name, as
                // SaveSensorData writes it.
                for (int k = 0; k < j; k++)
                {
                    countHWName = getValueList.IndexOf(SensorName, countHWName + 1);
                    if (countHWName > 0)
                    {
                        getValue = double.Parse(getValueList[countHWName + 3].ToString());   // Get target hardwares's sensor value.
                    }
                    else
                        return -1;
                }
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return getValue;
        }//End of GetListValueInSensorName

        /// <summary>
        /// Get Hardware's sensor data count.(ex. How many HDD,CPU...）
        /// </summary>
        /// <param name="getValueList">Save all data list's list.</param>
        /// <param name="HWtype">which hardware do you want to get?</param>
        /// <param name="SensorType">Which sensor data do you want to get?</param>
        /// <param name="j">Which Hardware count order do you want to get?</param>
        /// <returns></returns>
        public int GetListSensorTypeCount(List<string> getValueList, string HWtype, string SensorType, int j)
        {
            // Counts the sensors of the j-th hardware of this type. It returns -1 if the hardware
            // is not found.
            int countHWName = 0;
            string findHWname = " ";
            int countS = 0;
            try
            {
                for (int k = 0; k < j; k++)
                {
                    while (findHWname != HWtype) //Find the target HardwareName until the findHWname = hardwartype.
                    {
                        countHWName = getValueList.IndexOf("<HardwareType>", countHWName);
                        findHWname = getValueList[countHWName + 1];
                        if (countHWName == -1 && findHWname != HWtype)   // if "<HardwareType>" tag is last one in list that mean search error.
                            return -1;
                        if (countHWName >= 0)
                            countHWName++;
                    }
                    if (k < j - 1)   // Only the j-th hardware of this type is counted.
                    {
                        findHWname = " ";
                        continue;
                    }
                    int HWend = getValueList.IndexOf("<END>", countHWName);// Get the HardwareType count end position.
                    while (countHWName < HWend)
                    {
                        countHWName = getValueList.IndexOf("<SensorType>", countHWName);
                        if (countHWName == -1 || countHWName > HWend)   // No more <SensorType> tag in this hardware.
                            break;
                        findHWname = getValueList[countHWName + 1];
                        if (findHWname == SensorType)
                            countS++;
                        countHWName++;
                    }
                }//End of outside for loop
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return countS;
        }//End of GetListSensorTypeCount

        /// <summary>
        /// Get Hardware name.
        /// </summary>
        /// <param name="getValueList">Save all data list's list.</param>
        /// <param name="HWtype">which hardware do you want to get?</param>
        /// <param name="j">Which Hardware count order do you want to get?</param>
        /// <returns></returns>
        public string GetListHardwareName(List<string> getValueList, string HWtype, int j)
        {
            // Returns the name of the j-th header whose type is HWtype. It returns " " when j is 0
            // or below, and "-1" when the search fails.
            int countHWName = 0, HWend = 0, Counter = 0;
            string findHWtag = " ";
            string findHWName = " ";
            try
            {
                for (int i = 0; i < j; i++)
                {
                    while (Counter < j || findHWtag != HWtype) //Find the target HardwareName until the findHWname = hardwartype.
                    {
                        countHWName = getValueList.IndexOf("<HardwareType>", countHWName);
                        findHWtag = getValueList[countHWName + 1];
                        findHWName = getValueList[countHWName + 2];
                        if (countHWName == -1 && findHWtag != HWtype)   // if "<HardwareType>" tag is last one in list that mean search error.
                            return "-1";
                        countHWName++;
                        if (findHWtag == HWtype) Counter++;
                    }
                    HWend = getValueList.IndexOf("<END>", countHWName);// Get the HardwareType count end position.
                }//End of outside for loop
            }//End of try
            catch (Exception exc)
            {
                Core.XMLRecord.ErrorXMLProcess.ExceptionProcess(exc);
            }
            return findHWName;
        }// End of GetListHardwareName

        #region nameDefination Class(Reference: Easy Read)
        /// <summary>
        /// These strings must stay equal to the enum names from OpenHardwareMonitor and to the tags
        /// SaveSensorData writes, because every lookup compares strings.
        /// </summary>
        public class HWNames   // All hardwares and sensors names.
        {
            public const string Mainboard = "Mainboard";       //HardwareType.Mainboard
            public const string CPU = "CPU";                   //HardwareType.CPU
            public const string HDD = "HDD";                   //HardwareType.HDD
            public const string Load = "Load";                 //SensorType.Load
            public const string Temperature = "Temperature";   //SensorType.Temperature
            public const string Fan = "Fan";                   //SensorType.Fan
            public const string Clock = "Clock";               //SensorType.Clock
            public const string Power = "Power";               //SensorType.Power
            public const string RAM = "RAM";                   //Hardware_RAM
            public const string Data = "Data";                 //SensorType.Data
            public const string Voltage = "Voltage";           //SensorType.Voltage
            public const string SensorTag = "<SensorType>";    //Tag:Check each sensor's form.
            public const string HardwareTag = "<HardwareType>";//Tag:Check which type of hardware.
            public const string EndTag = "<END>";              //Tag:Save List's details.
            public const string SuperIO = "SuperIO";           //Sub hardware name.
            public const string GpuNvidia = "GpuNvidia";       //Hardware5:VGA,NVIDIA
            public const string GpuAti = "GpuAti";             //Hardware5:VGA,ATI
        }//End of nameDefination Class
        #endregion nameDefination Class(Reference: Easy Read)
    }
}
