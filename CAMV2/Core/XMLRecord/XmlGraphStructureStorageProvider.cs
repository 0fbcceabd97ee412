namespace CAMV2.Core.XMLRecord
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a storage provider for graphs that is based on XML data.
    /// </summary>
    public class XmlGraphStructureStorageProvider : IGraphStructureStorageProvider
    {
        #region Graph operations
        public void Save(GraphXMLStructure _aNode)
        {
            // One file per month, e.g. GraphXMLfile2024y3m.xml; the month has no leading zero.
            // The clock is read once, so the records loaded and saved are those of one month.
            DateTime now = DateTime.Now;
            var location = "GraphXMLfile" + now.Year + "y" + now.Month + "m.xml";

            List<GraphXMLStructure> records = new List<GraphXMLStructure>();

            // A file that fails to load is moved aside under the "_damaged" name.
            XMLProcessHelper.LoadXMLRecord<GraphXMLStructure>(ref records, location, location.Replace(".xml", "_damaged.xml"));

            // Newest record goes first; the whole file is rewritten on every save.
            records.Insert(0, _aNode);

            var graphXMLfileLocation = "GraphXMLfile" + now.Year + "y" + now.Month + "m.xml";
            XMLProcessHelper.SaveXMLRecord<GraphXMLStructure>(records, graphXMLfileLocation);
        }
        #endregion
    }
}
