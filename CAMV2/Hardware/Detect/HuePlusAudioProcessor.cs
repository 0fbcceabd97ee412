/*
 * Turns an audio volume percentage into per-LED RGB bytes for lighting strips and sends them to
 * devices. Colours come from stop tables keyed 0 to 100 in steps of 10: four built-in sets, or a
 * table rebuilt from a user's colour list. One of three pattern methods, chosen by name, fills
 * buffers of four rows by 40 LEDs, where row r is drawn for 10×(r+1) LEDs. A background thread
 * started by StartDetecting rebuilds these buffers for each device channel in AUDIO mode every 50
 * ms and sends the row matching the channel's strip count. A preview method renders the same way
 * from pending settings into a 240-byte array.
 */
using CAMV2.Core.XMLRecord;
using static CAMV2.Data.HardwareStructure;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CAMV2.Hardware.Detect
{
	/// <summary>
	/// All members are static, so the loop thread and the preview share these fields.
	/// </summary>
	public class HuePlusAudioProcessor
	{
		/// <summary>
		/// Device data read by the loop and the preview; Data.HuePlusLed supplies each device's
		/// strip counts per channel.
		/// </summary>
		public static MyComputer Data = null;
		/// <summary>
		/// Per-device settings indexed in step with Data.HuePlusLed, so the loop needs at least as
		/// many entries here as there are devices.
		/// </summary>
		public static List<HuePlusXmlStructure> HuePlusSettingsList = null;
		/// <summary>
		/// Pending settings that the preview renders from, separate from HuePlusSettingsList.
		/// </summary>
		public static HuePlusXmlStructure TemporarySettingsCopy = null;
		/// <summary>
		/// True while the audio loop is rendering frames; the preview reads it to decide whether to
		/// query the volume meter itself.
		/// </summary>
		public static bool IfDetecting = false;

		/// <summary>
		/// Built-in colour sets: the outer key is a set index from 0 to 3, the inner key a stop
		/// from 0 to 100 in steps of 10.
		/// </summary>
		public static Dictionary<int, Dictionary<int, ColorRGB>> ColorDictionary = null;
		/// <summary>
		/// Stop table rebuilt from the current channel's colour list on every render in the loop;
		/// the preview uses the next field so the two never overwrite each other's stops.
		/// </summary>
		public static Dictionary<int, ColorRGB> CustomColorDictionary = null;
		public static Dictionary<int, ColorRGB> CustomColorDictionaryForPreview = null;
		public static Thread HuePlusAudioModeThr = null;

		/// <summary>
		/// Indexed [pattern slot][row][LED], 3×4×40; the slot matches GetPatternModeIndex, and row
		/// r holds the pattern for 10×(r+1) LEDs.
		/// </summary>
		public static List<List<List<byte>>> AllPatternStripCountsR = null;
		public static List<List<List<byte>>> AllPatternStripCountsG = null;
		public static List<List<List<byte>>> AllPatternStripCountsB = null;

		public static List<List<List<byte>>> AllPatternPreviewStripCountsR = null;
		public static List<List<List<byte>>> AllPatternPreviewStripCountsG = null;
		public static List<List<List<byte>>> AllPatternPreviewStripCountsB = null;

		/// <summary>
		/// Indexed [row][LED], 4×40, and reused by the loop for each device channel in turn.
		/// </summary>
		public static List<List<byte>> StripCountsR = null;
		public static List<List<byte>> StripCountsG = null;
		public static List<List<byte>> StripCountsB = null;

		/// <summary>
		/// Same shape as the StripCounts buffers, written only by the preview.
		/// </summary>
		public static List<List<byte>> PreviewStripCountsR = null;
		public static List<List<byte>> PreviewStripCountsG = null;
		public static List<List<byte>> PreviewStripCountsB = null;

		/// <summary>
		/// Entries 1 and 2 hold the buffer row for channels 1 and 2 of the device being processed:
		/// its strip count minus one, floored at 0.
		/// </summary>
		public static int[] ChannelStripCounts = new int[3];

		public static int PatternModeIndex = 0;
		public static int PreviewPatternModeIndex = 0;

		/// <summary>
		/// Brings the three lists to 3×4×40 and zeros them. Only the R list's counts decide when
		/// rows and bytes are added, so G and B must keep the same shape. Starting from empty, each
		/// level grows by one entry per loop pass, so index i or j exists when it is used. A row
		/// that already holds 40 bytes is zeroed in place.
		/// </summary>
		private static void LoopCleanAllPatternBytes(ref List<List<List<byte>>> stripCountsRBytes, ref List<List<List<byte>>> stripCountsGBytes, ref List<List<List<byte>>> stripCountsBBytes)
		{
			try
			{
				for (int i = 0; i < 3; i++)
				{
					if (stripCountsRBytes.Count < 3)
					{
						stripCountsRBytes.Add(new List<List<byte>>());
						stripCountsGBytes.Add(new List<List<byte>>());
						stripCountsBBytes.Add(new List<List<byte>>());
					}
					for (int j = 0; j < 4; j++)
					{
						if (stripCountsRBytes[i].Count < 4)
						{
							stripCountsRBytes[i].Add(new List<byte>());
							stripCountsGBytes[i].Add(new List<byte>());
							stripCountsBBytes[i].Add(new List<byte>());
						}
						for (int k = 0; k < 40; k++)
						{
							if (stripCountsRBytes[i][j].Count < 40) stripCountsRBytes[i][j].Add(0); else stripCountsRBytes[i][j][k] = 0;
							if (stripCountsGBytes[i][j].Count < 40) stripCountsGBytes[i][j].Add(0); else stripCountsGBytes[i][j][k] = 0;
							if (stripCountsBBytes[i][j].Count < 40) stripCountsBBytes[i][j].Add(0); else stripCountsBBytes[i][j][k] = 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Same as above for the 4×40 single-pattern buffers. The zeroing matters because the
		/// pattern methods write only the LEDs at or below the volume level, so every LED above it
		/// must already be dark.
		/// </summary>
		private static void LoopCleanBytes(ref List<List<byte>> stripCountsRBytes, ref List<List<byte>> stripCountsGBytes, ref List<List<byte>> stripCountsBBytes)
		{
			try
			{
				for (int j = 0; j < 4; j++)
				{
					if (stripCountsRBytes.Count < 4)
					{
						stripCountsRBytes.Add(new List<byte>());
						stripCountsGBytes.Add(new List<byte>());
						stripCountsBBytes.Add(new List<byte>());
					}
					for (int k = 0; k < 40; k++)
					{
						if (stripCountsRBytes[j].Count < 40) stripCountsRBytes[j].Add(0); else stripCountsRBytes[j][k] = 0;
						if (stripCountsGBytes[j].Count < 40) stripCountsGBytes[j].Add(0); else stripCountsGBytes[j][k] = 0;
						if (stripCountsBBytes[j].Count < 40) stripCountsBBytes[j].Add(0); else stripCountsBBytes[j][k] = 0;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Writes start + (end − start) × numerator / denominator into each of getResult's
		/// channels, using integer division that truncates toward zero. Example: R 0 to 200 at 1/3
		/// gives 66; R 200 to 0 at 1/2 gives 100. A zero denominator throws before R is written, so
		/// getResult is left unchanged and the error is logged.
		/// </summary>
		public static void GetColorBetween(ColorRGB startColor, ColorRGB endColor, int numerator, int denominator, ColorRGB getResult)
		{
			try
			{
				getResult.R = (byte)(startColor.R + ((endColor.R - startColor.R) * numerator) / denominator);
				getResult.G = (byte)(startColor.G + ((endColor.G - startColor.G) * numerator) / denominator);
				getResult.B = (byte)(startColor.B + ((endColor.B - startColor.B) * numerator) / denominator);
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Fills stops 0 to 100 from a list of colours. If the table is null, it is created with
		/// eleven black stops, and the ref hands it back to the caller's field. Stops 0 and 10 take
		/// the first colour and stop 100 the last. For lists of 2 to 8 colours, each colour is
		/// placed on a stop and the gaps are interpolated. Lists of one colour, or of more than
		/// eight, set only stops 0, 10 and 100. An empty list throws on the first index, and the
		/// error is logged.
		/// </summary>
		public static void InitializeCustomColorDictionary(ref Dictionary<int, ColorRGB> customDictionary, List<ColorRGB> colorThList, string patternString)
		{
			try
			{
				if (customDictionary == null)
				{
					customDictionary = new Dictionary<int, ColorRGB>();
					for (int i = 0; i <= 100; i += 10) customDictionary.Add(i, new ColorRGB { R = 0, G = 0, B = 0 });
				}

				customDictionary[10].R = customDictionary[0].R = colorThList[0].R;
				customDictionary[10].G = customDictionary[0].G = colorThList[0].G;
				customDictionary[10].B = customDictionary[0].B = colorThList[0].B;

				// For the serial-percent pattern, stop 10 is nudged a tenth of the way toward the
				// second colour, if there is one. This keeps it from repeating stop 0. Example:
				// first R 0 and second R 200 give stop 10 R = 20.
				if (patternString == "AUDIO-DEFAULT3" && colorThList.Count > 1)
				{
					customDictionary[10].R = (byte)(customDictionary[0].R + (colorThList[1].R - colorThList[0].R) / 10);
					customDictionary[10].G = (byte)(customDictionary[0].G + (colorThList[1].G - colorThList[0].G) / 10);
					customDictionary[10].B = (byte)(customDictionary[0].B + (colorThList[1].B - colorThList[0].B) / 10);
				}

				// With a single colour, this is the same colour as stops 0 and 10.
				customDictionary[100].R = colorThList[colorThList.Count - 1].R;
				customDictionary[100].G = colorThList[colorThList.Count - 1].G;
				customDictionary[100].B = colorThList[colorThList.Count - 1].B;

				// With three colours the middle one sits at stop 50. With two, stop 50 is halfway
				// between the ends, so R 0 and 255 give 127.
				if (colorThList.Count == 2 || colorThList.Count == 3)
				{
					if (colorThList.Count == 3)
					{
						customDictionary[50].R = colorThList[1].R;
						customDictionary[50].G = colorThList[1].G;
						customDictionary[50].B = colorThList[1].B;
					}
					else if (colorThList.Count == 2)
					{
						customDictionary[50].R = (byte)(customDictionary[0].R + (customDictionary[100].R - customDictionary[0].R) / 2);
						customDictionary[50].G = (byte)(customDictionary[0].G + (customDictionary[100].G - customDictionary[0].G) / 2);
						customDictionary[50].B = (byte)(customDictionary[0].B + (customDictionary[100].B - customDictionary[0].B) / 2);
					}

					// The fraction (i − 10)/40 places stops 20, 30 and 40 at 1/4, 2/4 and 3/4 of
					// the way from stop 0 to stop 50. Example: R 0 to 200 gives 50, 100 and 150.
					// The base is stop 0, so the nudged stop 10 does not shift them.
					for (int i = 20; i < 50; i += 10)
					{
						customDictionary[i].R = (byte)(customDictionary[0].R + (customDictionary[50].R - customDictionary[0].R) * (i - 10) / 40);
						customDictionary[i].G = (byte)(customDictionary[0].G + (customDictionary[50].G - customDictionary[0].G) * (i - 10) / 40);
						customDictionary[i].B = (byte)(customDictionary[0].B + (customDictionary[50].B - customDictionary[0].B) * (i - 10) / 40);
					}
					// Stops 60 to 90 sit at fifths from stop 50 to stop 100; for example, R 200 to
					// 0 gives 160, 120, 80 and 40.
					for (int i = 60; i <= 90; i += 10)
					{
						customDictionary[i].R = (byte)(customDictionary[50].R + (customDictionary[100].R - customDictionary[50].R) * (i - 50) / 50);
						customDictionary[i].G = (byte)(customDictionary[50].G + (customDictionary[100].G - customDictionary[50].G) * (i - 50) / 50);
						customDictionary[i].B = (byte)(customDictionary[50].B + (customDictionary[100].B - customDictionary[50].B) * (i - 50) / 50);
					}
				}

				// Four colours: the second and third go to stops 40 and 70, and each gap is split
				// in thirds. Example: stop 10 R 0 and stop 40 R 90 give stop 20 R 30 and stop 30 R
				// 60.
				if (colorThList.Count == 4)
				{
					customDictionary[40].R = colorThList[1].R;
					customDictionary[40].G = colorThList[1].G;
					customDictionary[40].B = colorThList[1].B;

					customDictionary[70].R = colorThList[2].R;
					customDictionary[70].G = colorThList[2].G;
					customDictionary[70].B = colorThList[2].B;

					for (int i = 20; i <= 30; i += 10)
					{
						customDictionary[i].R = (byte)(customDictionary[10].R + (customDictionary[40].R - customDictionary[10].R) * (i - 10) / 30);
						customDictionary[i].G = (byte)(customDictionary[10].G + (customDictionary[40].G - customDictionary[10].G) * (i - 10) / 30);
						customDictionary[i].B = (byte)(customDictionary[10].B + (customDictionary[40].B - customDictionary[10].B) * (i - 10) / 30);
					}
					for (int i = 50; i <= 60; i += 10)
					{
						customDictionary[i].R = (byte)(customDictionary[40].R + (customDictionary[70].R - customDictionary[40].R) * (i - 40) / 30);
						customDictionary[i].G = (byte)(customDictionary[40].G + (customDictionary[70].G - customDictionary[40].G) * (i - 40) / 30);
						customDictionary[i].B = (byte)(customDictionary[40].B + (customDictionary[70].B - customDictionary[40].B) * (i - 40) / 30);
					}
					for (int i = 80; i <= 90; i += 10)
					{
						customDictionary[i].R = (byte)(customDictionary[70].R + (customDictionary[100].R - customDictionary[70].R) * (i - 70) / 30);
						customDictionary[i].G = (byte)(customDictionary[70].G + (customDictionary[100].G - customDictionary[70].G) * (i - 70) / 30);
						customDictionary[i].B = (byte)(customDictionary[70].B + (customDictionary[100].B - customDictionary[70].B) * (i - 70) / 30);
					}
				}

				// Five colours: the middle three go to stops 30, 50 and 70, with midpoints at 20,
				// 40 and 60. Stops 80 and 90 sit at thirds from 70 to 100.
				if (colorThList.Count == 5)
				{
					customDictionary[30].R = colorThList[1].R;
					customDictionary[30].G = colorThList[1].G;
					customDictionary[30].B = colorThList[1].B;

					customDictionary[50].R = colorThList[2].R;
					customDictionary[50].G = colorThList[2].G;
					customDictionary[50].B = colorThList[2].B;

					customDictionary[70].R = colorThList[3].R;
					customDictionary[70].G = colorThList[3].G;
					customDictionary[70].B = colorThList[3].B;

					GetColorBetween(customDictionary[10], customDictionary[30], 1, 2, customDictionary[20]);

					GetColorBetween(customDictionary[30], customDictionary[50], 1, 2, customDictionary[40]);

					GetColorBetween(customDictionary[50], customDictionary[70], 1, 2, customDictionary[60]);

					GetColorBetween(customDictionary[70], customDictionary[100], 1, 3, customDictionary[80]);

					GetColorBetween(customDictionary[70], customDictionary[100], 2, 3, customDictionary[90]);
				}

				// Six colours: the second to fifth go to stops 30, 50, 70 and 90, with a midpoint
				// in each gap; the sixth is already at 100.
				if (colorThList.Count == 6)
				{
					customDictionary[30].R = colorThList[1].R;
					customDictionary[30].G = colorThList[1].G;
					customDictionary[30].B = colorThList[1].B;

					customDictionary[50].R = colorThList[2].R;
					customDictionary[50].G = colorThList[2].G;
					customDictionary[50].B = colorThList[2].B;

					customDictionary[70].R = colorThList[3].R;
					customDictionary[70].G = colorThList[3].G;
					customDictionary[70].B = colorThList[3].B;

					customDictionary[90].R = colorThList[4].R;
					customDictionary[90].G = colorThList[4].G;
					customDictionary[90].B = colorThList[4].B;

					GetColorBetween(customDictionary[10], customDictionary[30], 1, 2, customDictionary[20]);

					GetColorBetween(customDictionary[30], customDictionary[50], 1, 2, customDictionary[40]);

					GetColorBetween(customDictionary[50], customDictionary[70], 1, 2, customDictionary[60]);

					GetColorBetween(customDictionary[70], customDictionary[90], 1, 2, customDictionary[80]);
				}

				// Seven colours also occupy stops 80 and 90, so only stops 20, 40 and 60 are
				// interpolated.
				if (colorThList.Count == 7)
				{
					customDictionary[30].R = colorThList[1].R;
					customDictionary[30].G = colorThList[1].G;
					customDictionary[30].B = colorThList[1].B;

					customDictionary[50].R = colorThList[2].R;
					customDictionary[50].G = colorThList[2].G;
					customDictionary[50].B = colorThList[2].B;

					customDictionary[70].R = colorThList[3].R;
					customDictionary[70].G = colorThList[3].G;
					customDictionary[70].B = colorThList[3].B;

					customDictionary[80].R = colorThList[4].R;
					customDictionary[80].G = colorThList[4].G;
					customDictionary[80].B = colorThList[4].B;

					customDictionary[90].R = colorThList[5].R;
					customDictionary[90].G = colorThList[5].G;
					customDictionary[90].B = colorThList[5].B;

					GetColorBetween(customDictionary[10], customDictionary[30], 1, 2, customDictionary[20]);

					GetColorBetween(customDictionary[30], customDictionary[50], 1, 2, customDictionary[40]);

					GetColorBetween(customDictionary[50], customDictionary[70], 1, 2, customDictionary[60]);
				}

				// Eight colours fill stop 30 and stops 50 to 90, leaving only stops 20 and 40 as
				// midpoints.
				if (colorThList.Count == 8)
				{
					customDictionary[30].R = colorThList[1].R;
					customDictionary[30].G = colorThList[1].G;
					customDictionary[30].B = colorThList[1].B;

					customDictionary[50].R = colorThList[2].R;
					customDictionary[50].G = colorThList[2].G;
					customDictionary[50].B = colorThList[2].B;

					customDictionary[60].R = colorThList[3].R;
					customDictionary[60].G = colorThList[3].G;
					customDictionary[60].B = colorThList[3].B;

					customDictionary[70].R = colorThList[4].R;
					customDictionary[70].G = colorThList[4].G;
					customDictionary[70].B = colorThList[4].B;

					customDictionary[80].R = colorThList[5].R;
					customDictionary[80].G = colorThList[5].G;
					customDictionary[80].B = colorThList[5].B;

					customDictionary[90].R = colorThList[6].R;
					customDictionary[90].G = colorThList[6].G;
					customDictionary[90].B = colorThList[6].B;

					GetColorBetween(customDictionary[10], customDictionary[30], 1, 2, customDictionary[20]);

					GetColorBetween(customDictionary[30], customDictionary[50], 1, 2, customDictionary[40]);
				}
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Builds the four preset sets the first time and does nothing on later calls. In each set,
		/// stop 0 repeats stop 10. Of the pattern methods here, only the serial-percent ones read
		/// stop 0.
		/// </summary>
		public static void InitializeColorDictionary()
		{
			try
			{
				if (ColorDictionary == null)
				{
					ColorDictionary = new Dictionary<int, Dictionary<int, ColorRGB>>();
					ColorDictionary.Add(0, new Dictionary<int, ColorRGB>());
					ColorDictionary[0].Add(0, new ColorRGB { R = 255, G = 000, B = 000 });
					ColorDictionary[0].Add(10, new ColorRGB { R = 255, G = 000, B = 000 });
					ColorDictionary[0].Add(20, new ColorRGB { R = 255, G = 100, B = 000 });
					ColorDictionary[0].Add(30, new ColorRGB { R = 255, G = 255, B = 000 });
					ColorDictionary[0].Add(40, new ColorRGB { R = 000, G = 255, B = 000 });
					ColorDictionary[0].Add(50, new ColorRGB { R = 000, G = 255, B = 155 });
					ColorDictionary[0].Add(60, new ColorRGB { R = 000, G = 255, B = 255 });
					ColorDictionary[0].Add(70, new ColorRGB { R = 000, G = 155, B = 255 });
					ColorDictionary[0].Add(80, new ColorRGB { R = 000, G = 000, B = 255 });
					ColorDictionary[0].Add(90, new ColorRGB { R = 255, G = 000, B = 255 });
					ColorDictionary[0].Add(100, new ColorRGB { R = 155, G = 000, B = 255 });

					ColorDictionary.Add(1, new Dictionary<int, ColorRGB>());
					ColorDictionary[1].Add(0, new ColorRGB { R = 255, G = 255, B = 000 });
					ColorDictionary[1].Add(10, new ColorRGB { R = 255, G = 255, B = 000 });
					ColorDictionary[1].Add(20, new ColorRGB { R = 255, G = 230, B = 000 });
					ColorDictionary[1].Add(30, new ColorRGB { R = 255, G = 205, B = 000 });
					ColorDictionary[1].Add(40, new ColorRGB { R = 255, G = 180, B = 000 });
					ColorDictionary[1].Add(50, new ColorRGB { R = 255, G = 150, B = 000 });
					ColorDictionary[1].Add(60, new ColorRGB { R = 255, G = 105, B = 000 });
					ColorDictionary[1].Add(70, new ColorRGB { R = 255, G = 075, B = 000 });
					ColorDictionary[1].Add(80, new ColorRGB { R = 255, G = 050, B = 000 });
					ColorDictionary[1].Add(90, new ColorRGB { R = 255, G = 025, B = 000 });
					ColorDictionary[1].Add(100, new ColorRGB { R = 255, G = 000, B = 000 });

					ColorDictionary.Add(2, new Dictionary<int, ColorRGB>());
					ColorDictionary[2].Add(0, new ColorRGB { R = 000, G = 255, B = 000 });
					ColorDictionary[2].Add(10, new ColorRGB { R = 000, G = 255, B = 000 });
					ColorDictionary[2].Add(20, new ColorRGB { R = 000, G = 255, B = 050 });
					ColorDictionary[2].Add(30, new ColorRGB { R = 000, G = 255, B = 100 });
					ColorDictionary[2].Add(40, new ColorRGB { R = 000, G = 255, B = 150 });
					ColorDictionary[2].Add(50, new ColorRGB { R = 000, G = 255, B = 200 });
					ColorDictionary[2].Add(60, new ColorRGB { R = 000, G = 255, B = 255 });
					ColorDictionary[2].Add(70, new ColorRGB { R = 000, G = 180, B = 255 });
					ColorDictionary[2].Add(80, new ColorRGB { R = 000, G = 120, B = 255 });
					ColorDictionary[2].Add(90, new ColorRGB { R = 000, G = 060, B = 255 });
					ColorDictionary[2].Add(100, new ColorRGB { R = 000, G = 000, B = 255 });

					ColorDictionary.Add(3, new Dictionary<int, ColorRGB>());
					ColorDictionary[3].Add(0, new ColorRGB { R = 000, G = 000, B = 255 });
					ColorDictionary[3].Add(10, new ColorRGB { R = 000, G = 000, B = 255 });
					ColorDictionary[3].Add(20, new ColorRGB { R = 050, G = 000, B = 255 });
					ColorDictionary[3].Add(30, new ColorRGB { R = 100, G = 000, B = 255 });
					ColorDictionary[3].Add(40, new ColorRGB { R = 150, G = 000, B = 255 });
					ColorDictionary[3].Add(50, new ColorRGB { R = 200, G = 000, B = 255 });
					ColorDictionary[3].Add(60, new ColorRGB { R = 255, G = 000, B = 255 });
					ColorDictionary[3].Add(70, new ColorRGB { R = 255, G = 000, B = 180 });
					ColorDictionary[3].Add(80, new ColorRGB { R = 255, G = 000, B = 120 });
					ColorDictionary[3].Add(90, new ColorRGB { R = 255, G = 000, B = 060 });
					ColorDictionary[3].Add(100, new ColorRGB { R = 255, G = 000, B = 000 });
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Creates the three lists if any is null, building ColorDictionary at the same time
		/// because the colour-set pattern overloads read it. Then it reshapes and zeros the lists.
		/// ColorDictionary is built only on the creation path.
		/// </summary>
		public static void InitializeAllPatternRgb()
		{
			try
			{
				if (AllPatternStripCountsR == null || AllPatternStripCountsG == null || AllPatternStripCountsB == null)
				{
					AllPatternStripCountsR = new List<List<List<byte>>>();
					AllPatternStripCountsG = new List<List<List<byte>>>();
					AllPatternStripCountsB = new List<List<List<byte>>>();

					InitializeColorDictionary();
				}
				LoopCleanAllPatternBytes(ref AllPatternStripCountsR, ref AllPatternStripCountsG, ref AllPatternStripCountsB);
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Called before every render, so the buffers start dark and keep their 4×40 shape.
		/// </summary>
		public static void InitializeRgb()
		{
			try
			{
				if (StripCountsR == null || StripCountsG == null || StripCountsB == null)
				{
					StripCountsR = new List<List<byte>>();
					StripCountsG = new List<List<byte>>();
					StripCountsB = new List<List<byte>>();
				}
				LoopCleanBytes(ref StripCountsR, ref StripCountsG, ref StripCountsB);
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Preview counterpart of InitializeAllPatternRgb, with its own lists and the same
		/// ColorDictionary.
		/// </summary>
		public static void InitializeAllPatternPreviewRgb()
		{
			try
			{
				if (AllPatternPreviewStripCountsR == null || AllPatternPreviewStripCountsG == null || AllPatternPreviewStripCountsB == null)
				{
					AllPatternPreviewStripCountsR = new List<List<List<byte>>>();
					AllPatternPreviewStripCountsG = new List<List<List<byte>>>();
					AllPatternPreviewStripCountsB = new List<List<List<byte>>>();

					InitializeColorDictionary();
				}
				LoopCleanAllPatternBytes(ref AllPatternPreviewStripCountsR, ref AllPatternPreviewStripCountsG, ref AllPatternPreviewStripCountsB);
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		public static void InitializePreviewRgb()
		{
			try
			{
				if (PreviewStripCountsR == null || PreviewStripCountsG == null || PreviewStripCountsB == null)
				{
					PreviewStripCountsR = new List<List<byte>>();
					PreviewStripCountsG = new List<List<byte>>();
					PreviewStripCountsB = new List<List<byte>>();
				}
				LoopCleanBytes(ref PreviewStripCountsR, ref PreviewStripCountsG, ref PreviewStripCountsB);
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Writes pattern slot 0. Row i−1 splits its 10×i LEDs into ten blocks of i LEDs, and block
		/// b covers the volume range (10b, 10b+10]. Blocks below the volume get the full colour of
		/// stop 10(b+1). The block containing the volume gets that colour scaled by (volume −
		/// 10b)/10, and higher blocks are left untouched. Example: at volume 35 in row 1 (20 LEDs),
		/// LEDs 0–5 show stops 10, 20 and 30 in full, and LEDs 6–7 show stop 40 at half. At zero
		/// volume nothing is written.
		/// </summary>
		public static void SetAllStripsInSeriesColors(ref List<List<List<byte>>> stripCountsR, ref List<List<List<byte>>> stripCountsG, ref List<List<List<byte>>> stripCountsB, int colorSetIndex)
		{
			try
			{
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j += i)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						if (VolumeDetector.VolumePercent > ((j / i) % 10) * 10 && VolumeDetector.VolumePercent <= ((j / i) % 10 + 1) * 10)
						{
							for (int k = j; k < j + i; k++)
							{
								stripCountsR[0][i - 1][k] = (byte)(ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].R * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
								stripCountsG[0][i - 1][k] = (byte)(ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].G * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
								stripCountsB[0][i - 1][k] = (byte)(ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].B * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
							}
						}
						else if (VolumeDetector.VolumePercent > ((j / i) % 10 + 1) * 10)
						{
							for (int k = j; k < j + i; k++)
							{
								stripCountsR[0][i - 1][k] = ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].R;
								stripCountsG[0][i - 1][k] = ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].G;
								stripCountsB[0][i - 1][k] = ColorDictionary[colorSetIndex][((j / i) % 10 + 1) * 10].B;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Writes pattern slot 1. LED j takes its stop from j % 10, so the 10-LED bar repeats along
		/// the row; row 3 (40 LEDs) shows four identical copies. Example: at volume 35 in row 1,
		/// LEDs 0–2 and 10–12 are full, and LEDs 3 and 13 show stop 40 at half.
		/// </summary>
		public static void SetSameColorToEachStrip(ref List<List<List<byte>>> stripCountsR, ref List<List<List<byte>>> stripCountsG, ref List<List<List<byte>>> stripCountsB, int colorSetIndex)
		{
			try
			{
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j++)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						if (VolumeDetector.VolumePercent > (j % 10) * 10 && VolumeDetector.VolumePercent <= ((j % 10) + 1) * 10)
						{
							stripCountsR[1][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].R * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
							stripCountsG[1][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].G * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
							stripCountsB[1][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].B * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
						}
						else if (VolumeDetector.VolumePercent > ((j % 10) + 1) * 10)
						{
							stripCountsR[1][i - 1][j] = ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].R;
							stripCountsG[1][i - 1][j] = ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].G;
							stripCountsB[1][i - 1][j] = ColorDictionary[colorSetIndex][((j % 10) + 1) * 10].B;
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Writes pattern slot 2. LED j of row i−1 sits at position 10/i × j on the 0 to 100 scale,
		/// so row 3 uses 0, 2.5, …, 97.5. Each LED whose position is below the volume gets a colour
		/// interpolated between the stops on either side of its position. The LED whose span
		/// (position, position + 10/i] contains the volume is then dimmed further. Positions stay
		/// below 100, so the upper stop is at most 100.
		/// </summary>
		public static void SetSerialPercentColor(ref List<List<List<byte>>> stripCountsR, ref List<List<List<byte>>> stripCountsG, ref List<List<List<byte>>> stripCountsB, int colorSetIndex)
		{
			try
			{
				double transferIndex = 0;
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j++)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						// Example: row 3, LED 5 sits at position 12.5, giving a colour a quarter
						// of the way from stop 10 to stop 20. At volume 14 that LED is scaled by
						// 1.5/2.5 = 0.6.
						transferIndex = (double)10 / (double)i * j;
						if (VolumeDetector.VolumePercent > transferIndex)
						{
							stripCountsR[2][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][(int)(transferIndex / 10) * 10].R + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (ColorDictionary[colorSetIndex][((int)(transferIndex / 10) + 1) * 10].R - ColorDictionary[colorSetIndex][((int)(transferIndex / 10)) * 10].R));
							stripCountsG[2][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][(int)(transferIndex / 10) * 10].G + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (ColorDictionary[colorSetIndex][((int)(transferIndex / 10) + 1) * 10].G - ColorDictionary[colorSetIndex][((int)(transferIndex / 10)) * 10].G));
							stripCountsB[2][i - 1][j] = (byte)(ColorDictionary[colorSetIndex][(int)(transferIndex / 10) * 10].B + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (ColorDictionary[colorSetIndex][((int)(transferIndex / 10) + 1) * 10].B - ColorDictionary[colorSetIndex][((int)(transferIndex / 10)) * 10].B));
							if (VolumeDetector.VolumePercent > transferIndex && VolumeDetector.VolumePercent <= (transferIndex + ((double)10 / (double)i)))
							{
								stripCountsR[2][i - 1][j] = (byte)(stripCountsR[2][i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
								stripCountsG[2][i - 1][j] = (byte)(stripCountsG[2][i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
								stripCountsB[2][i - 1][j] = (byte)(stripCountsB[2][i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}


		/// <summary>
		/// Same block logic as the colour-set overload, but it writes the 4×40 buffer directly and
		/// reads the given custom stop table.
		/// </summary>
		public static void SetAllStripsInSeriesColors(ref List<List<byte>> stripCountsR, ref List<List<byte>> stripCountsG, ref List<List<byte>> stripCountsB, Dictionary<int, ColorRGB> customDictionary)
		{
			try
			{
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j += i)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						if (VolumeDetector.VolumePercent > ((j / i) % 10) * 10 && VolumeDetector.VolumePercent <= ((j / i) % 10 + 1) * 10)
						{
							for (int k = j; k < j + i; k++)
							{
								stripCountsR[i - 1][k] = (byte)(customDictionary[((j / i) % 10 + 1) * 10].R * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
								stripCountsG[i - 1][k] = (byte)(customDictionary[((j / i) % 10 + 1) * 10].G * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
								stripCountsB[i - 1][k] = (byte)(customDictionary[((j / i) % 10 + 1) * 10].B * (VolumeDetector.VolumePercent - ((j / i) % 10) * 10) / 10);
							}
						}
						else if (VolumeDetector.VolumePercent > ((j / i) % 10 + 1) * 10)
						{
							for (int k = j; k < j + i; k++)
							{
								stripCountsR[i - 1][k] = customDictionary[((j / i) % 10 + 1) * 10].R;
								stripCountsG[i - 1][k] = customDictionary[((j / i) % 10 + 1) * 10].G;
								stripCountsB[i - 1][k] = customDictionary[((j / i) % 10 + 1) * 10].B;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Same repeating-bar logic as the colour-set overload, applied to a 4×40 buffer and a
		/// custom stop table.
		/// </summary>
		public static void SetSameColorToEachStrip(ref List<List<byte>> stripCountsR, ref List<List<byte>> stripCountsG, ref List<List<byte>> stripCountsB, Dictionary<int, ColorRGB> customDictionary)
		{
			try
			{
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j++)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						if (VolumeDetector.VolumePercent > (j % 10) * 10 && VolumeDetector.VolumePercent <= ((j % 10) + 1) * 10)
						{
							stripCountsR[i - 1][j] = (byte)(customDictionary[((j % 10) + 1) * 10].R * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
							stripCountsG[i - 1][j] = (byte)(customDictionary[((j % 10) + 1) * 10].G * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
							stripCountsB[i - 1][j] = (byte)(customDictionary[((j % 10) + 1) * 10].B * (VolumeDetector.VolumePercent - (j % 10) * 10) / 10);
						}
						else if (VolumeDetector.VolumePercent > ((j % 10) + 1) * 10)
						{
							stripCountsR[i - 1][j] = customDictionary[((j % 10) + 1) * 10].R;
							stripCountsG[i - 1][j] = customDictionary[((j % 10) + 1) * 10].G;
							stripCountsB[i - 1][j] = customDictionary[((j % 10) + 1) * 10].B;
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Same position-based gradient as the colour-set overload, applied to a 4×40 buffer and a
		/// custom stop table.
		/// </summary>
		public static void SetSerialPercentColor(ref List<List<byte>> stripCountsR, ref List<List<byte>> stripCountsG, ref List<List<byte>> stripCountsB, Dictionary<int, ColorRGB> customDictionary)
		{
			try
			{
				double transferIndex = 0;
				for (int i = 1; i < 5; i++)
				{
					for (int j = 0; j < 10 * i; j++)
					{
						if (VolumeDetector.VolumePercent == 0) break;
						transferIndex = (double)10 / (double)i * j;
						if (VolumeDetector.VolumePercent > transferIndex)
						{
							stripCountsR[i - 1][j] = (byte)(customDictionary[(int)(transferIndex / 10) * 10].R + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (customDictionary[((int)(transferIndex / 10) + 1) * 10].R - customDictionary[((int)(transferIndex / 10)) * 10].R));
							stripCountsG[i - 1][j] = (byte)(customDictionary[(int)(transferIndex / 10) * 10].G + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (customDictionary[((int)(transferIndex / 10) + 1) * 10].G - customDictionary[((int)(transferIndex / 10)) * 10].G));
							stripCountsB[i - 1][j] = (byte)(customDictionary[(int)(transferIndex / 10) * 10].B + (transferIndex - (int)(transferIndex / 10) * 10) / (double)10 * (customDictionary[((int)(transferIndex / 10) + 1) * 10].B - customDictionary[((int)(transferIndex / 10)) * 10].B));
							if (VolumeDetector.VolumePercent > transferIndex && VolumeDetector.VolumePercent <= (transferIndex + ((double)10 / (double)i)))
							{
								stripCountsR[i - 1][j] = (byte)(stripCountsR[i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
								stripCountsG[i - 1][j] = (byte)(stripCountsG[i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
								stripCountsB[i - 1][j] = (byte)(stripCountsB[i - 1][j] * (VolumeDetector.VolumePercent - transferIndex) / ((double)10 / (double)i));
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// An unrecognised or null pattern name writes nothing, so the buffers stay as cleaned and
		/// the LEDs stay dark.
		/// </summary>
		public static void SetPatternMode(string patternString, ref List<List<byte>> stripCountsR, ref List<List<byte>> stripCountsG, ref List<List<byte>> stripCountsB, Dictionary<int, ColorRGB> customDictionary)
		{
			try
			{
				if (patternString == "AUDIO-DEFAULT") SetAllStripsInSeriesColors(ref stripCountsR, ref stripCountsG, ref stripCountsB, customDictionary);
				else if (patternString == "AUDIO-DEFAULT2") SetSameColorToEachStrip(ref stripCountsR, ref stripCountsG, ref stripCountsB, customDictionary);
				else if (patternString == "AUDIO-DEFAULT3") SetSerialPercentColor(ref stripCountsR, ref stripCountsG, ref stripCountsB, customDictionary);
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Starts the loop thread only if none is running. A thread that has ended, through loop
		/// exit or an exception, is replaced. As a background thread, it does not keep the process
		/// alive.
		/// </summary>
		public static void StartDetecting()
		{
			try
			{
				if (HuePlusAudioModeThr == null || !HuePlusAudioModeThr.IsAlive)
				{
					HuePlusAudioModeThr = new Thread(AudioDetectingLoop);
					HuePlusAudioModeThr.IsBackground = true;
					HuePlusAudioModeThr.Priority = ThreadPriority.Normal;
					HuePlusAudioModeThr.Start();
				}
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Each pass reads the volume, then walks every device and channel and renders into the
		/// shared buffers. For each channel using AUDIO it sends one row, then sleeps 50 ms before
		/// the next pass. The thread ends when devices and settings exist but no channel used AUDIO
		/// in that pass.
		/// </summary>
		public static void AudioDetectingLoop()
		{
			try
			{
				bool moreMemAleaseLoop = false;
				while (true)
				{
					moreMemAleaseLoop = false;
					// If settings or devices are missing, the pass is skipped and the thread
					// sleeps and retries, so it keeps running in that state.
					if (HuePlusSettingsList != null && HuePlusSettingsList.Count > 0 && Data.HuePlusLed != null && Data.HuePlusLed.Length > 0)
					{
						// Called once per pass, ahead of the device loop.
						VolumeDetector.CanGetAudioMeterInformationPeakValue();
						for (int deviceIndex = 0; deviceIndex < Data.HuePlusLed.Length; deviceIndex++)
						{
							// A strip count of 4 maps to row 3, lighting 40 LEDs, while 0 or 1
							// maps to row 0. Counts must be at most 4, because the buffers hold
							// four rows.
							ChannelStripCounts[1] = Data.HuePlusLed[deviceIndex].StripeCountsInChannel[1];
							ChannelStripCounts[2] = Data.HuePlusLed[deviceIndex].StripeCountsInChannel[2];
							ChannelStripCounts[1] = ChannelStripCounts[1] - 1 >= 0 ? ChannelStripCounts[1] - 1 : 0;
							ChannelStripCounts[2] = ChannelStripCounts[2] - 1 >= 0 ? ChannelStripCounts[2] - 1 : 0;
							for (int channelIndex = 0; channelIndex < 3; channelIndex++)
							{
								// When channel 0's settings apply and are in AUDIO, they drive
								// both channels. One render from channel 0's profile is sent to
								// channels 1 and 2 as each is switched on, and the break then
								// skips the per-channel branches.
								if (channelIndex == 0 && HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[0] && HuePlusSettingsList[deviceIndex].SelectedModeName[0] == "AUDIO")
								{
									moreMemAleaseLoop = true;
									IfDetecting = true;
									InitializeRgb();
									InitializeCustomColorDictionary(ref CustomColorDictionary, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].ColorThList, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].PatternMode);

									SetPatternMode(HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].PatternMode, ref StripCountsR, ref StripCountsG, ref StripCountsB, CustomColorDictionary);

									if (HuePlusSettingsList[deviceIndex].Channel1OnOff != "Off")
									{
										// A frame is sent while the volume is non-zero. At zero
										// volume, one frame is sent while ZeroVolumeCounter is 0,
										// and it is dark because the pattern wrote nothing.
										if (VolumeDetector.VolumePercent != 0 || VolumeDetector.ZeroVolumeCounter == 0)
										{
											// ProductInListFinder takes a 1-based device position.
											// ToArray hands over a copy of the row, so rebuilding
											// the shared buffers for the next channel does not
											// alter a frame already passed on.
											HuePlusControl.SetAudioModeLight(MyProtocol.MySerialPortProcess.ProductInListFinder("HuePlus", deviceIndex + 1), 1, 255, 0, 0, 0, StripCountsR[ChannelStripCounts[1]].ToArray(), StripCountsG[ChannelStripCounts[1]].ToArray(), StripCountsB[ChannelStripCounts[1]].ToArray());
										}
									}

									if (channelIndex == 0 && HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[0] && HuePlusSettingsList[deviceIndex].SelectedModeName[0] == "AUDIO" && HuePlusSettingsList[deviceIndex].Channel2OnOff != "Off")
									{
										if (VolumeDetector.VolumePercent != 0 || VolumeDetector.ZeroVolumeCounter == 0)
										{
											HuePlusControl.SetAudioModeLight(MyProtocol.MySerialPortProcess.ProductInListFinder("HuePlus", deviceIndex + 1), 2, 255, 0, 0, 0, StripCountsR[ChannelStripCounts[2]].ToArray(), StripCountsG[ChannelStripCounts[2]].ToArray(), StripCountsB[ChannelStripCounts[2]].ToArray());
										}
									}
									break;
								}
								else if (channelIndex > 0 && ((channelIndex == 1 && HuePlusSettingsList[deviceIndex].Channel1OnOff != "Off") || (channelIndex == 2 && HuePlusSettingsList[deviceIndex].Channel2OnOff != "Off")))
								{
									// The channel's own AUDIO settings take over when channel 0's
									// settings do not apply.
									if (!HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[0] && HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[channelIndex] && HuePlusSettingsList[deviceIndex].SelectedModeName[channelIndex] == "AUDIO")
									{
										moreMemAleaseLoop = true;
										IfDetecting = true;
										InitializeRgb();
										InitializeCustomColorDictionary(ref CustomColorDictionary, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[channelIndex]].ColorThList, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[channelIndex]].PatternMode);

										SetPatternMode(HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[channelIndex]].PatternMode, ref StripCountsR, ref StripCountsG, ref StripCountsB, CustomColorDictionary);

										if (VolumeDetector.VolumePercent != 0 || VolumeDetector.ZeroVolumeCounter == 0)
										{
											HuePlusControl.SetAudioModeLight(MyProtocol.MySerialPortProcess.ProductInListFinder("HuePlus", deviceIndex + 1), (byte)(channelIndex), 255, 0, 0, 0, StripCountsR[ChannelStripCounts[channelIndex]].ToArray(), StripCountsG[ChannelStripCounts[channelIndex]].ToArray(), StripCountsB[ChannelStripCounts[channelIndex]].ToArray());
										}
									}
									else if (!HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[0] && !HuePlusSettingsList[deviceIndex].IfChannelsSettingWork[channelIndex] && HuePlusSettingsList[deviceIndex].SelectedModeName[0] == "AUDIO")
									{
										moreMemAleaseLoop = true;
										IfDetecting = true;
										InitializeRgb();
										InitializeCustomColorDictionary(ref CustomColorDictionary, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].ColorThList, HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].PatternMode);

										SetPatternMode(HuePlusSettingsList[deviceIndex].Audio[HuePlusSettingsList[deviceIndex].ChannelModeProfileIndex[0]].PatternMode, ref StripCountsR, ref StripCountsG, ref StripCountsB, CustomColorDictionary);

										if (VolumeDetector.VolumePercent != 0 || VolumeDetector.ZeroVolumeCounter == 0)
										{
											HuePlusControl.SetAudioModeLight(MyProtocol.MySerialPortProcess.ProductInListFinder("HuePlus", deviceIndex + 1), (byte)(channelIndex), 255, 0, 0, 0, StripCountsR[ChannelStripCounts[channelIndex]].ToArray(), StripCountsG[ChannelStripCounts[channelIndex]].ToArray(), StripCountsB[ChannelStripCounts[channelIndex]].ToArray());
										}
									}
								}
							}
						}
						// The counter is raised only after all devices have been processed, so
						// every device receives the dark frame in the same pass.
						if (VolumeDetector.VolumePercent == 0 && VolumeDetector.ZeroVolumeCounter == 0) VolumeDetector.ZeroVolumeCounter++;
						// Ends the loop when no channel rendered audio in this pass.
						if (!moreMemAleaseLoop) break;
					}
					Thread.Sleep(50);
				}
				// The catch also clears the flag, so after any exit the preview resumes querying
				// the volume meter itself.
				IfDetecting = false;
			}
			catch (Exception ex)
			{
				IfDetecting = false;
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Replaces result with 240 bytes: 40 LEDs × RGB for channel 1, then 40 for channel 2. Here
		/// which is a 0-based index into Data.HuePlusLed. The preview buffers are rebuilt at the
		/// start of each section, at stripIndex 0 and 120. Channel 1's bytes are copied out before
		/// the rebuild for channel 2. A section with no AUDIO settings stays zero. Because the new
		/// array is assigned first, an exception partway through leaves the caller with a partly
		/// filled array.
		/// </summary>
		public static void AudioDetectingForPreview(int which, ref byte[] result)
		{
			try
			{
				result = new byte[240];
				// While the loop runs, it already calls the volume method on each pass, so the
				// preview skips its own call.
				if (!IfDetecting)
				{
					VolumeDetector.CanGetAudioMeterInformationPeakValue();
				}
				// The preview's own rows, so that the audio loop's rows for the device it writes
				// are left alone.
				int[] ChannelStripCounts = new int[3];
				ChannelStripCounts[1] = Data.HuePlusLed[which].StripeCountsInChannel[1];
				ChannelStripCounts[2] = Data.HuePlusLed[which].StripeCountsInChannel[2];
				ChannelStripCounts[1] = ChannelStripCounts[1] - 1 >= 0 ? ChannelStripCounts[1] - 1 : 0;
				ChannelStripCounts[2] = ChannelStripCounts[2] - 1 >= 0 ? ChannelStripCounts[2] - 1 : 0;
				for (int stripIndex = 0; stripIndex < 240; stripIndex += 3)
				{
					if (stripIndex < 120)
					{
						// The channel's own AUDIO settings are used only when channel 0's settings
						// are off. Otherwise the branch below checks only channel 0's mode name,
						// not IfChannelsSettingWork[0].
						if (!TemporarySettingsCopy.IfChannelsSettingWork[0] && TemporarySettingsCopy.IfChannelsSettingWork[1] && TemporarySettingsCopy.SelectedModeName[1] == "AUDIO")
						{
							if (stripIndex == 0)
							{
								InitializePreviewRgb();
								InitializeCustomColorDictionary(ref CustomColorDictionaryForPreview, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[1]].ColorThList, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[1]].PatternMode);
								SetPatternMode(TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[1]].PatternMode, ref PreviewStripCountsR, ref PreviewStripCountsG, ref PreviewStripCountsB, CustomColorDictionaryForPreview);
							}
							// (stripIndex / 3) % 40 gives the LED index within a section; for
							// example, stripIndex 123 maps to LED 1 of channel 2.
							result[stripIndex] = PreviewStripCountsR[ChannelStripCounts[1]][(stripIndex / 3) % 40];
							result[stripIndex + 1] = PreviewStripCountsG[ChannelStripCounts[1]][(stripIndex / 3) % 40];
							result[stripIndex + 2] = PreviewStripCountsB[ChannelStripCounts[1]][(stripIndex / 3) % 40];
						}
						else if (TemporarySettingsCopy.SelectedModeName[0] == "AUDIO")
						{
							if (stripIndex == 0)
							{
								InitializePreviewRgb();
								InitializeCustomColorDictionary(ref CustomColorDictionaryForPreview, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].ColorThList, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].PatternMode);
								SetPatternMode(TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].PatternMode, ref PreviewStripCountsR, ref PreviewStripCountsG, ref PreviewStripCountsB, CustomColorDictionaryForPreview);
							}
							result[stripIndex] = PreviewStripCountsR[ChannelStripCounts[1]][(stripIndex / 3) % 40];
							result[stripIndex + 1] = PreviewStripCountsG[ChannelStripCounts[1]][(stripIndex / 3) % 40];
							result[stripIndex + 2] = PreviewStripCountsB[ChannelStripCounts[1]][(stripIndex / 3) % 40];
						}
					}
					else if (stripIndex >= 120 && stripIndex < 240)
					{
						if (!TemporarySettingsCopy.IfChannelsSettingWork[0] && TemporarySettingsCopy.IfChannelsSettingWork[2] && TemporarySettingsCopy.SelectedModeName[2] == "AUDIO")
						{
							if (stripIndex == 120)
							{
								InitializePreviewRgb();
								InitializeCustomColorDictionary(ref CustomColorDictionaryForPreview, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[2]].ColorThList, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[2]].PatternMode);
								SetPatternMode(TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[2]].PatternMode, ref PreviewStripCountsR, ref PreviewStripCountsG, ref PreviewStripCountsB, CustomColorDictionaryForPreview);
							}
							result[stripIndex] = PreviewStripCountsR[ChannelStripCounts[2]][(stripIndex / 3) % 40];
							result[stripIndex + 1] = PreviewStripCountsG[ChannelStripCounts[2]][(stripIndex / 3) % 40];
							result[stripIndex + 2] = PreviewStripCountsB[ChannelStripCounts[2]][(stripIndex / 3) % 40];
						}
						else if (TemporarySettingsCopy.SelectedModeName[0] == "AUDIO")
						{
							if (stripIndex == 120)
							{
								InitializePreviewRgb();
								InitializeCustomColorDictionary(ref CustomColorDictionaryForPreview, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].ColorThList, TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].PatternMode);
								SetPatternMode(TemporarySettingsCopy.Audio[TemporarySettingsCopy.ChannelModeProfileIndex[0]].PatternMode, ref PreviewStripCountsR, ref PreviewStripCountsG, ref PreviewStripCountsB, CustomColorDictionaryForPreview);
							}
							result[stripIndex] = PreviewStripCountsR[ChannelStripCounts[2]][(stripIndex / 3) % 40];
							result[stripIndex + 1] = PreviewStripCountsG[ChannelStripCounts[2]][(stripIndex / 3) % 40];
							result[stripIndex + 2] = PreviewStripCountsB[ChannelStripCounts[2]][(stripIndex / 3) % 40];
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
			}
		}

		/// <summary>
		/// Maps a pattern name to the pattern slot its method writes: 0 for block series, 1 for the
		/// repeating bar, 2 for serial percent. Unknown or null names give 0.
		/// </summary>
		public static int GetPatternModeIndex(string patternString)
		{
			try
			{
				if (patternString == "AUDIO-DEFAULT") return 0;
				else if (patternString == "AUDIO-DEFAULT2") return 1;
				else if (patternString == "AUDIO-DEFAULT3") return 2;
				return 0;
			}
			catch (Exception ex)
			{
				ErrorXMLProcess.ExceptionProcess(ex);
				return 0;
			}
		}
	}
}
