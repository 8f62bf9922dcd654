using System;
using System.Text;
using System.Xml;
using Datev.Sdd.Data.ClientInterfaces;
using System.IO;

namespace Datev.Sdd.Data.ClientPlugIn
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.datev.de/CTI/ZSD_DataEnvironment.xsd")]
	public class DataEntriesDataEntry {
		
		private Request request;
		
		private string contractIdentifierField;
		
		private string dataEnvironmentField;
		
		private string elementNameField;
		
		private string filterExpressionField;
		
		private string dataFileField;
		
		
		internal Request Request {
			get {
				if (request == null) {
					request = new RequestImpl(this);
				}
				
				return request;
			}
		}
		
		internal string Data {
			get {
				if (data.Length == 0) {
					if (String.IsNullOrEmpty(DataFile))
						throw new Exception("Es wurde keine Datendatei angegeben");
					
					string df = DataFile;
					
					if (!File.Exists(df))
						df = Path.Combine(Proxy.Instance.configPath, DataFile);
					
					if (!File.Exists(df))
						throw new Exception(String.Format("Die Datendatei {0} wurde nicht gefunden", DataFile));

                    using (XmlTextReader reader = new XmlTextReader(df))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.PreserveWhitespace = false;
                        doc.Load(reader);
                        doc.Normalize();
                        reader.Close();
                        
                        using (StringWriter sw = new StringWriter(data))
                        {
                            doc.Save(sw);
                            sw.Close();
                        }
                    }
				}
				
				return data.ToString();
			}
		}
		
		internal bool CompareFilter(string filter)
		{
			if (filterDocument == null)
				filterDocument = FilterToXmlDocument(filterExpressionField);
			
			return CompareXmlFilter(filterDocument, FilterToXmlDocument(filter));
		}
		
		private static bool CompareXmlFilter(XmlNode filter1, XmlNode filter2)
		{
			if (filter1 == null && filter2 == null)
				return true;
			
			if (filter1 == null || filter2 == null)
				return false;
			
			// Check attributes if present
			if ((filter1.Attributes != null && filter2.Attributes == null) || (filter1.Attributes == null && filter2.Attributes != null))
				return false;
			
			// Check childnodes if present
			if ((filter1.ChildNodes != null && filter2.ChildNodes == null) || (filter1.ChildNodes == null && filter2.ChildNodes != null))
				return false;
			
			if (filter1.Attributes != null)
			{
				if (filter1.Attributes.Count != filter2.Attributes.Count)
					return false;
				
				foreach(XmlAttribute a1 in filter1.Attributes)
				{
					XmlAttribute a2 = filter2.Attributes.GetNamedItem(a1.Name) as XmlAttribute;
					
					if (a2 == null)
						return false;
					
					if (String.Compare(a1.Value, a2.Value) != 0)
						return false;
				}
			}
			
			if (filter1.HasChildNodes || filter2.HasChildNodes)
			{
				if (filter1.ChildNodes.Count != filter2.ChildNodes.Count)
					return false;
				
				foreach(XmlNode n1 in filter1.ChildNodes)
				{
					bool found = false;
					
					foreach(XmlNode n2 in filter2.ChildNodes)
					{
						if (String.Compare(n1.Name, n2.Name) == 0 && CompareXmlFilter(n1, n2))
						{
							found = true;
							break;
						}
					}
					
					if (!found)
						return found;
				}
				
				
				return true;
			}
			
			
			return String.Compare(filter1.Value, filter2.Value) == 0;
			
		}
		
		private static XmlDocument FilterToXmlDocument(string filter)
		{
			if (String.IsNullOrEmpty(filter))
				return null;
			
			using (StringReader sr = new StringReader(filter))
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(sr);
				sr.Close();
				
				doc.PreserveWhitespace = false;
				
				return doc;
			}
		}
		
		private XmlDocument filterDocument;
		private StringBuilder data = new StringBuilder();
		
		public string ContractIdentifier {
			get {
				return this.contractIdentifierField;
			}
			set {
				this.contractIdentifierField = value;
			}
		}
		
		public string DataEnvironment {
			get {
				return this.dataEnvironmentField;
			}
			set {
				this.dataEnvironmentField = value;
			}
		}
		
		public string ElementName {
			get {
				return this.elementNameField;
			}
			set {
				this.elementNameField = value;
			}
		}
		
		public string FilterExpression {
			get {
				return this.filterExpressionField;
			}
			set {
				this.filterExpressionField = value;
			}
		}
		
		public string DataFile {
			get {
				return this.dataFileField;
			}
			set {
				this.dataFileField = value;
			}
		}
	}
}
