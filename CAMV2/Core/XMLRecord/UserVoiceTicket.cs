/*
 * Builds and posts a support ticket whose attachments are the diagnostic files found on disk.
 * PostBugReport creates a client from the three constants and posts what CreateTicket returns to
 * the tickets endpoint. CreateTicket fills a UserVoiceTicket, which holds an email and a
 * UserVoiceBody. It turns each log, flow-record, hardware and history file that is present into a
 * base64 attachment. The three plain classes use lower-case, underscore names such as content_type
 * and are handed to the client as the request body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CAMV2.Hardware;
using Ionic.Zip;

using System.Net.Http;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Core.XMLRecord
{
    public class UserVoiceTicketAttachment
    {
        public string name { get; set; }
        public string data { get; set; }
        public string content_type { get; set; }

    }

    public class UserVoiceTicket
    {
        public string email { get; set; }
        /// <summary>
        /// A public field rather than a property; CreateTicket always assigns it before filling it
        /// in.
        /// </summary>
        public UserVoiceBody ticket;
    }

    public class UserVoiceBody
    {
        public string state { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Set from the collected list at the end of CreateTicket, and an empty array when no file
        /// was found.
        /// </summary>
        public UserVoiceTicketAttachment[] attachments { get; set; }

    }

    public class UserVoiceReport
    {
        public const string SUBDOMAIN_NAME = "example-subdomain";
        public const string API_KEY = "YOUR_USERVOICE_API_KEY";
        public const string API_SECRET = "YOUR_USERVOICE_API_SECRET";

        /// <summary>
        /// The state is fixed to "open" and the subject to "C# SDK", so the caller's text goes only
        /// into the message.
        /// </summary>
        public static void PostBugReport(string email, string message)
        {
            var client = new UserVoice.Client(SUBDOMAIN_NAME, API_KEY, API_SECRET);
            var ticket = client.Post("/api/v1/tickets.json", CreateTicket(email, "open", "C# SDK", message))["ticket"];
        }

        /// <summary>
        /// The ticket always gets a body and an attachment array, because the catch falls through
        /// to the attachment assignment. Files are checked relative to the working directory,
        /// except the minute history, which LoadJsonRecord also resolves under
        /// GlobalSettings.BasePath.
        /// </summary>
        public static UserVoiceTicket CreateTicket(string email, string state, string subject, string message)
        {
            var ticket = new UserVoiceTicket();
            ticket.email = email;

            ticket.ticket = new UserVoiceBody();
            ticket.ticket.state = state;
            ticket.ticket.subject = subject;
            ticket.ticket.message = message;

            List<UserVoiceTicketAttachment> attachmentList = new List<UserVoiceTicketAttachment>();

            // An exception stops collecting at that point: files added before it stay attached and
            // later ones are skipped. For example, if FlowRecord.xml cannot be read, only the
            // error logs found before it are sent.
            try
            { 

                #region error logs
                if (System.IO.File.Exists("ErrorLog.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("ErrorLog.xml"))
                    {
                        //添加回傳 Error Log
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "ErrorLog.xml";
                        // The file is read as text and then re-encoded as UTF-8 before base64, so
                        // the attachment carries the text as decoded by StreamReader, not the raw
                        // bytes.
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                if (System.IO.File.Exists("ErrorLog-ClientSide.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("ErrorLog-ClientSide.xml"))
                    {
                        //添加回傳 Error-ClientSide Log
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        // The name drops the .xml extension here and for the flow-record and
                        // OpenData files, while ErrorLog.xml and hwinfo.hwt keep their full file
                        // names.
                        aAttachment.name = "ErrorLog-ClientSide";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                #endregion

                #region PS response speed test
                // Each flow-record file is optional; a missing one simply adds no attachment.
                if (System.IO.File.Exists("FlowRecord.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("FlowRecord.xml"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "FlowRecord";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                if (System.IO.File.Exists("FlowRecord-DetectAllPorts.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("FlowRecord-DetectAllPorts.xml"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "FlowRecord-DetectAllPorts";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                if (System.IO.File.Exists("FlowRecord-DetectKraken.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("FlowRecord-DetectKraken.xml"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "FlowRecord-DetectKraken";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                if (System.IO.File.Exists("FlowRecord-DetectGrid.xml"))
                {
                    using (StreamReader FlowRecordReader = new StreamReader("FlowRecord-DetectGrid.xml"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "FlowRecord-DetectGrid";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FlowRecordReader.ReadToEnd()));
                        aAttachment.content_type = "application/xml";
                        attachmentList.Add(aAttachment);
                    }
                }
                #endregion

                if (File.Exists("hwinfo.hwt"))
                {
                    using (StreamReader hwinfoTXTReader = new StreamReader("hwinfo.hwt"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "hwinfo.hwt";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hwinfoTXTReader.ReadToEnd()));
                        // This file and OpenData.xml are labelled with the content type "text"
                        // rather than an XML type.
                        aAttachment.content_type = "text";
                        attachmentList.Add(aAttachment);
                    }
                }

                if (File.Exists("OpenData.xml"))
                {
                    using (StreamReader OpenDataTXTReader = new StreamReader("OpenData.xml"))
                    {
                        UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                        aAttachment.name = "OpenData";
                        aAttachment.data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(OpenDataTXTReader.ReadToEnd()));
                        aAttachment.content_type = "text";
                        attachmentList.Add(aAttachment);
                    }
                }

                if (File.Exists("DataHistory-Minute.json"))
                {
                    // The list starts empty because of how LoadJsonRecord fails. If the BasePath
                    // copy is missing, or it fails to parse, LoadJsonRecord moves it to the
                    // _damaged name and never assigns the list. Count then stays 0 and no history
                    // attachment is added.
                    List<MyComputer> _loadRecord = new List<MyComputer>();

                    XMLProcessHelper.LoadJsonRecord(ref _loadRecord, "DataHistory-Minute.json", "DataHistory-Minute_damaged.json");

                    //只保留兩筆資料。
                    if (_loadRecord.Count > 0)
                    {
                        // Removing index 2 over and over keeps only the first two entries: a list
                        // of 5 loses its third entry three times and ends with 2. Only the
                        // attachment is trimmed; the file on disk is left as it was.
                        while (_loadRecord.Count > 2)
                            _loadRecord.RemoveAt(2);

                        #region 存檔至Json
                        // The trimmed list is serialized into memory rather than back to disk,
                        // using Json.NET's default settings.
                        var _serializer = new JsonSerializer();

                        using (var tempMemoryStream = new MemoryStream())
                        {
                            using (var writer = new StreamWriter(tempMemoryStream))
                            {
                                _serializer.Serialize(writer, _loadRecord);
                                writer.Flush();
                                tempMemoryStream.Position = 0;
                                // Closing the writer also closes the MemoryStream, but ToArray
                                // still returns the full contents of a closed MemoryStream. The
                                // flush just before it makes sure every byte is in the buffer
                                // first.
                                writer.Close();

                                UserVoiceTicketAttachment aAttachment = new UserVoiceTicketAttachment();
                                aAttachment.name = "DataHistory-Minute.json";
                                // These bytes are already the UTF-8 JSON written by StreamWriter,
                                // so no re-encoding step is applied here.
                                aAttachment.data = Convert.ToBase64String(tempMemoryStream.ToArray());
                                aAttachment.content_type = "text";
                                attachmentList.Add(aAttachment);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
            // This runs after the try/catch, so the ticket receives whatever was gathered,
            // possibly nothing.
            ticket.ticket.attachments = attachmentList.ToArray();

            return ticket;
        }
    }
}
