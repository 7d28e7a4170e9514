/*
 * XML-serialized record of one protocol message: every property maps to a fixed element name, and
 * every property that is not a list is a plain string, numeric ones included, so reading never
 * parses values. Repeating values use List properties, which XmlSerializer writes as sibling
 * elements sharing one name with no wrapper. Properties left null are left out of the output.
 * SetUser is the only helper that fills a field, and ToString shows just the message type.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using PriteDor.SDK.Util;

namespace PriteDor.SDK.Model
{
    /// <summary>
    /// XmlSerializer needs the implicit public parameterless constructor to create instances.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// The ElementName, not the property name, is what appears in the XML, so renaming a
        /// property leaves the XML unchanged while editing ElementName changes it.
        /// </summary>
        [XmlElement (ElementName = "Message_Type")]
        public string MessageType { get; set; }
        /// <summary>
        /// Distinct from Private_Key further down: the element names differ by an underscore, so
        /// each one reads only its own element.
        /// </summary>
        [XmlElement (ElementName = "PrivateKey")]
        public string PrivateKey { get; set; }
        /// <summary>
        /// Two names give two Certificate_Name elements; an empty or null list gives none.
        /// </summary>
        [XmlElement (ElementName = "Certificate_Name")]
        public List<string> CertificateName { get; set; }
        [XmlElement (ElementName = "NodeID")]
        public List<string> NodeID { get; set; }
        [XmlElement (ElementName = "Created")]
        public string Created { get; set; }
        [XmlElement (ElementName = "Certificate_Type")]
        public string Certificate_Type { get; set; }
        [XmlElement (ElementName = "Request_Status")]
        public string RequestStatus { get; set; }
        /// <summary>
        /// The element is UserID, which differs in case from the property.
        /// </summary>
        [XmlElement (ElementName = "UserID")]
        public List<string> UserId { get; set; }
        [XmlElement (ElementName = "Reg_ID")]
        public string RegID { get; set; }
        [XmlElement (ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement (ElementName = "Client_Key")]
        public string ClientKey { get; set; }
        [XmlElement (ElementName = "Email_Address")]
        public string EmailAddress { get; set; }
        [XmlElement (ElementName = "Protocol_Version")]
        public string Protocol_Version { get; set; }
        [XmlElement (ElementName = "Capability")]
        public List<string> Capability { get; set; }
        [XmlElement (ElementName = "Hierarchy_Name")]
        public List<string> Hierarchy_Name { get; set; }
        [XmlElement (ElementName = "Root_Cert_Name")]
        public string Root_Cert_Name { get; set; }
        [XmlElement (ElementName = "Root_Key_Name")]
        public string Root_Key_Name { get; set; }
        [XmlElement (ElementName = "Int_Cert_Name")]
        public string Int_Cert_Name { get; set; }
        [XmlElement (ElementName = "Int_Key_Name")]
        public string Int_Key_Name { get; set; }
        [XmlElement (ElementName = "CRL_URL")]
        public string CRL_URL { get; set; }
        [XmlElement (ElementName = "CPS_URL")]
        public string CPS_URL { get; set; }
        [XmlElement (ElementName = "Private_Key_Name")]
        public List<string> Private_Key_Name { get; set; }
        [XmlElement (ElementName = "PKCS12_Name")]
        public List<string> PKCS12_Name { get; set; }
        [XmlElement (ElementName = "Common_Name")]
        public string Common_Name { get; set; }
        [XmlElement (ElementName = "JabberID")]
        public string JabberID { get; set; }
        [XmlElement (ElementName = "Organization_Unit")]
        public string Organization_Unit { get; set; }
        [XmlElement (ElementName = "Organization")]
        public string Organization { get; set; }
        [XmlElement (ElementName = "Locality")]
        public string Locality { get; set; }
        [XmlElement (ElementName = "StateOrProvince")]
        public string StateOrProvince { get; set; }
        [XmlElement (ElementName = "Country_Code")]
        public string Country_Code { get; set; }
        [XmlElement (ElementName = "Address")]
        public string Address { get; set; }
        [XmlElement (ElementName = "Timezone")]
        public string Timezone { get; set; }
        [XmlElement (ElementName = "Contact1")]
        public string Contact1 { get; set; }
        [XmlElement (ElementName = "Contact2")]
        public string Contact2 { get; set; }
        [XmlElement (ElementName = "Contact3")]
        public string Contact3 { get; set; }
        [XmlElement (ElementName = "Contact4")]
        public string Contact4 { get; set; }
        [XmlElement (ElementName = "Presence")]
        public string Presence { get; set; }
        [XmlElement (ElementName = "IPv6_Address")]
        public string IPv6_Address { get; set; }
        [XmlElement (ElementName = "IPv4_Address")]
        public string IPv4_Address { get; set; }
        [XmlElement (ElementName = "Nodename")]
        public List<string> Nodename { get; set; }
        [XmlElement (ElementName = "Certificate")]
        public string Certificate { get; set; }
        [XmlElement (ElementName = "MessageID")]
        public string MessageID { get; set; }
        [XmlElement (ElementName = "Message_Request_Type")]
        public string MessageRequestType { get; set; }
        [XmlElement (ElementName = "Root_Certificate")]
        public string Root_Certificate { get; set; }
        [XmlElement (ElementName = "Int_Certificate")]
        public string Int_Certificate { get; set; }
        [XmlElement (ElementName = "Private_Key")]
        public string Private_Key { get; set; }
        [XmlElement (ElementName = "Last_Registered")]
        public string Last_Registered { get; set; }
        [XmlElement (ElementName = "Filter")]
        public string Filter { get; set; }
        /// <summary>
        /// Held as text, as are KeySize and Signature_KeySize, so a non-numeric value still
        /// deserializes.
        /// </summary>
        [XmlElement (ElementName = "Max_Count")]
        public string Max_Count { get; set; }
        [XmlElement (ElementName = "Last_Seen")]
        public string Last_Seen { get; set; }
        [XmlElement (ElementName = "CSR")]
        public string CSR { get; set; }
        [XmlElement (ElementName = "Algorithm_Name")]
        public string Algorithm_Name { get; set; }
        [XmlElement (ElementName = "KeySize")]
        public string KeySize { get; set; }
        [XmlElement (ElementName = "Reason")]
        public string Reason { get; set; }
        [XmlElement (ElementName = "Validity")]
        public string Validity { get; set; }
        [XmlElement (ElementName = "Revocation")]
        public string Revocation { get; set; }
        /// <summary>
        /// PKCS12 holds one value while PKCS12_Name is a list, each under its own element.
        /// </summary>
        [XmlElement (ElementName = "PKCS12")]
        public string PKCS12 { get; set; }
        [XmlElement (ElementName = "CSR_Name")]
        public List<string> CSR_Name { get; set; }
        [XmlElement (ElementName = "Signature_KeySize")]
        public string Signature_KeySize { get; set; }
        /// <summary>
        /// The property ArchivedKey is written under the element name KeyArchive.
        /// </summary>
        [XmlElement (ElementName = "KeyArchive")]
        public List<string> ArchivedKey { get; set; }

        /// <summary>
        /// Replaces UserId with a new one-item list when uid passes the check; otherwise any
        /// earlier list stays as it was.
        /// </summary>
        public void SetUser(string uid) {
            if (uid.IsNotNullNorEmpty())
            {
                var list = new List<string>();
                list.Add(uid);
                // A fresh list is assigned rather than added to, so earlier user IDs are dropped.
                UserId = list;
            }
        }

        /// <summary>
        /// Returns only MessageType, which stays null until it is set.
        /// </summary>
        public override string ToString()
        {
            return MessageType;
        }
    }
}
