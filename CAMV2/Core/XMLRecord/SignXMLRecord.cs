/*
 * Root document for XmlSerializer: XmlRoot and XmlType both name the element File, which holds a
 * top position number and a list of type and name pairs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// 於XML記錄自動CAM資料
    /// </summary>
    [XmlRoot("File")]
    [XmlType("File")]
    public class SignXMLRecord
    {
        private int _TopComponentPosition;
        private List<SignRecordStructure> _SignList;

        public int TopComponentPosition { get => _TopComponentPosition; set => _TopComponentPosition = value; }
        public List<SignRecordStructure> SignList { get => _SignList; set => _SignList = value; }
    }

    /// <summary>
    /// Each pair is written as child elements Type and Name.
    /// </summary>
    public class SignRecordStructure
    {
        private string _Type;
        private string _Name;

        public string Type { get => _Type; set => _Type = value; }
        public string Name { get => _Name; set => _Name = value; }
    }
}
