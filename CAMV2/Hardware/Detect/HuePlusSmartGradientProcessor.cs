/*
 * Turns a live reading into a colour step and a step fraction, then blends two neighbouring
 * colours of a smart-mode preset by that fraction. The reading is the average GPU temperature, the
 * average CPU temperature or the current game frame rate. The Check methods write colorTh and
 * gradientTh through ref parameters, matching what SetGradientColor takes to pick the two colours
 * and write the clamped blend into slot which of the caller's R, G and B arrays. Every method
 * catches its exceptions, hands them to ErrorXMLProcess.ExceptionProcess and returns normally, so
 * ref outputs keep whatever was last assigned.
 */
using System;
using System.Collections.Generic;

using CAMV2.Core.XMLRecord;
using static CAMV2.Data.HardwareStructure;
using CAMV2.Core;

namespace CAMV2.Hardware.Detect
{
    public class HuePlusSmartGradientProcessor
    {
        /// <summary>
        /// There are ten slots per channel for each smart source, and all start at -1, which lies
        /// outside any byte value. SetGradientColor fills slot which of the arrays it is given.
        /// </summary>
        public static int[] SmartGpuTempR = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartGpuTempG = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartGpuTempB = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartCpuTempR = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartCpuTempG = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartCpuTempB = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartFpsR = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartFpsG = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] SmartFpsB = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };


        public static void CheckLevelThByValue(ref int colorTh, ref int gradientTh, double value)
        {
            try
            {
                // Readings map to bands ten wide: below 30 gives step 0, 100 or more gives the
                // last step with no blend, and the loop finds the band for anything in between.
                // For example, 47.6 falls in band i = 2 (40 to 50), giving colorTh = 2 and
                // gradientTh = 47 - 40 = 7.
                if (value < 30)
                {
                    colorTh = 0;
                    gradientTh = 0;
                }
                else if (value >= 100)
                {
                    colorTh = ConstStrings.HuePlusSmartMaxColorIndex;
                    gradientTh = 0;
                }
                else
                {
                    // Bands i = 0 and i = 8 never match, because values below 30 and from 100 up
                    // are handled above. So colorTh ends between 1 and 7 and gradientTh between 0
                    // and 9. A NaN reading fails every test and leaves both outputs as passed in.
                    for (int i = 0; i < 9; i++)
                    {
                        if (value >= (i * 10 + 20) && value < ((i + 1) * 10 + 20))
                        {
                            colorTh = i;
                            gradientTh = (int)value - (i * 10 + 20);
                        }
                    }

                }
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }

        public static void CheckColorThByGpuTemp(ref int colorTh, ref int gradientTh, MyComputer data)
        {
            try
            {
                // With no GPU entries the average stays 0, which falls in the below-30 case and
                // gives step 0; the CPU version below behaves the same way.
                double tempValue = 0;
                if (data.GPUs != null && data.GPUs.Length > 0)
                {
                    for (int i = 0; i < data.GPUs.Length; i++)
                    {
                        tempValue += data.GPUs[i].Temperature;
                    }
                    tempValue = tempValue / data.GPUs.Length;
                }

                CheckLevelThByValue(ref colorTh, ref gradientTh, tempValue);
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }

        public static void CheckColorThByCpuTemp(ref int colorTh, ref int gradientTh, MyComputer data)
        {
            try
            {
                double tempValue = 0;
                if (data.CPUs != null && data.CPUs.Length > 0)
                {
                    for (int i = 0; i < data.CPUs.Length; i++)
                    {
                        tempValue += data.CPUs[i].Temperature;
                    }
                    tempValue = tempValue / data.CPUs.Length;
                }

                CheckLevelThByValue(ref colorTh, ref gradientTh, tempValue);
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }

        public static void CheckColorThByFps(ref int colorTh, ref int gradientTh)
        {
            try
            {
                CheckLevelThByValue(ref colorTh, ref gradientTh, FPSRecordProcessor.CurrentGameFps);
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }

        public static void SetGradientRGB(int gradientTh, int which, int[] elementColor, byte color, byte nextColor)
        {
            try
            {
                // Byte operands are promoted to int, so a falling colour gives a negative
                // difference, and integer division truncates toward zero. For example, color 200,
                // nextColor 50 and gradientTh 7 give 200 + (-150 * 7) / 10 = 200 - 105 = 95.
                elementColor[which] = color + ((nextColor - color) * gradientTh) / 10;
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }

        public static void SetGradientColor(List<PresetSettings> smartMode, int profileIndex, int colorTh, int gradientTh, int which, int[] smartR, int[] smartG, int[] smartB)
        {
            try
            {
                // Below the last step the colour is blended toward the next entry. At the last
                // step there is no next entry, so the final colour is copied unchanged.
                if (colorTh < ConstStrings.HuePlusSmartMaxColorIndex)
                {
                    SetGradientRGB(gradientTh, which, smartR, smartMode[profileIndex].ColorThList[colorTh].R, smartMode[profileIndex].ColorThList[colorTh + 1].R);
                    SetGradientRGB(gradientTh, which, smartG, smartMode[profileIndex].ColorThList[colorTh].G, smartMode[profileIndex].ColorThList[colorTh + 1].G);
                    SetGradientRGB(gradientTh, which, smartB, smartMode[profileIndex].ColorThList[colorTh].B, smartMode[profileIndex].ColorThList[colorTh + 1].B);
                }

                else
                {
                    smartR[which] = smartMode[profileIndex].ColorThList[colorTh].R;
                    smartG[which] = smartMode[profileIndex].ColorThList[colorTh].G;
                    smartB[which] = smartMode[profileIndex].ColorThList[colorTh].B;
                }

                // Clamps each written slot to 0..255. A gradientTh from 0 to 9 already keeps the
                // result between the two colours, so this matters only for other values passed in.
                smartR[which] = smartR[which] < 0 ? 0 : smartR[which]; smartR[which] = smartR[which] > 255 ? 255 : smartR[which];
                smartG[which] = smartG[which] < 0 ? 0 : smartG[which]; smartG[which] = smartG[which] > 255 ? 255 : smartG[which];
                smartB[which] = smartB[which] < 0 ? 0 : smartB[which]; smartB[which] = smartB[which] > 255 ? 255 : smartB[which];
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            finally { }
        }


        public static int SetWithinByteRange(int value)
        {
            try
            {
                if (value < 0)
                {
                    return 0;
                }
                else if (value > 255)
                {
                    return 255;
                }
                else
                {
                    return value;
                }
            }
            catch (Exception ex) { ErrorXMLProcess.ExceptionProcess(ex); }
            return 0;
        }
    }
}
