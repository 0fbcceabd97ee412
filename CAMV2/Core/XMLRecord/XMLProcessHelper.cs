using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CAMV2.Hardware;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// Generic XmlProcessHelper class
    /// </summary>
    public static class XMLProcessHelper
    {
        /// <summary>
        /// One lock guards every load and save, so XML and JSON file access is serialized across
        /// all paths.
        /// </summary>
        static object _lockNum = new object();
        /// <summary>
        /// 從指定路徑中讀取List<T>物件。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static void LoadXMLRecord<T>(ref List<T> _saveList, string path, string damagedFilePath)
        {
            // The file is looked for, read and moved aside in BasePath, whatever the working
            // directory.
            path = GlobalSettings.BasePath + "\\" + path;
            damagedFilePath = GlobalSettings.BasePath + "\\" + damagedFilePath;
            if (File.Exists(path))
            {
                lock (_lockNum)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                    System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path);
                    try
                    {
                        // On success the caller's list is replaced; when the file is absent the
                        // list is left unchanged.
                        _saveList = (List<T>)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // The reader is closed before copying and deleting, so the file is no
                        // longer held open.
                        reader.Close();
                        // A file that fails to deserialize is copied to damagedFilePath,
                        // overwriting any older copy, then deleted so the next load starts clean.
                        File.Copy(path, damagedFilePath, true);
                        File.Delete(path);
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 從指定路徑中讀取單物件。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveXML"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static void LoadXMLRecord<T>(ref T _saveXML, string path, string damagedFilePath)
        {
            // Same recovery rules (and BasePath) as the list overload, for a single object.
            path = GlobalSettings.BasePath + "\\" + path;
            damagedFilePath = GlobalSettings.BasePath + "\\" + damagedFilePath;
            if (File.Exists(path) )
            {
                lock (_lockNum)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path);
                    try
                    {
                        _saveXML = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        File.Copy(path, damagedFilePath, true);
                        File.Delete(path);
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 存檔List<T>到指定路徑中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveList"></param>
        public static void SaveXMLRecord<T>(List<T> _saveList, string path)
        {
            lock (_lockNum)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                // Overwrites the file rather than appending. The writer is closed even when
                // Serialize throws, though the file is then left partly written.
                using (TextWriter writer = new StreamWriter(GlobalSettings.BasePath + "\\" + path, false))
                    serializer.Serialize(writer, _saveList);
            }
        }

        /// <summary>
        /// 存檔單物件到指定路徑中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveXML"></param>
        public static void SaveXMLRecord<T>(T _saveXML, string path)
        {
            lock (_lockNum)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (TextWriter writer = new StreamWriter(GlobalSettings.BasePath + "\\" + path, false))
                    serializer.Serialize(writer, _saveXML);
            }
        }

        /// <summary>
        /// 從指定路徑中讀取單物件。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveJson"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static void LoadJsonRecord<T>(ref T _saveJson, string path, string damagedFilePath)
        {
            // JSON counterpart of the single-object load, with the same BasePath and damaged-file
            // handling.
            path = GlobalSettings.BasePath + "\\" + path;
            damagedFilePath = GlobalSettings.BasePath + "\\" + damagedFilePath;
            if (File.Exists(path))
            {
                lock (_lockNum)
                {
                    var serializer = new JsonSerializer();
                    TextReader reader = new StreamReader(path);
                    try
                    {
                        _saveJson = (T)serializer.Deserialize(reader, typeof(T));
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        File.Copy(path, damagedFilePath, true);
                        File.Delete(path);
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 存檔單物件到指定路徑中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveJSON"></param>
        public static void SaveJsonRecord<T>(T _saveJSON, string path)
        {
            // A failure, such as an unwritable path, is logged in the error log.
            try
            {
                lock (_lockNum)
                {
                    var serializer = new JsonSerializer();
                    using (TextWriter writer = new StreamWriter(GlobalSettings.BasePath + "\\" + path, false))
                        serializer.Serialize(writer, _saveJSON);
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }


        /// <summary>
        /// saveJson to memory streaming.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_saveJSON"></param>
        /// <returns></returns>
        public static MemoryStream SaveJsonRecordInMemoryStream<T>(T _saveJSON)
        {
            // Returns the stream rewound to position 0 and unclosed, and the caller owns its
            // disposal. The writer stays unclosed, since closing it would close the stream too.
            lock (_lockNum)
            {
                MemoryStream tempMemoryStream = new MemoryStream();

                JsonSerializer _serializer = new JsonSerializer();

                var writer = new StreamWriter(tempMemoryStream);
                _serializer.Serialize(writer, _saveJSON);

                writer.Flush();
                tempMemoryStream.Position = 0;

                return tempMemoryStream;
            }
        }
    }
}
