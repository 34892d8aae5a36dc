/*
 * Loads role-specific XML documents from resources embedded in this assembly. Each getter builds a
 * resource name from decoded text around the role number, plus a type string for the navigation
 * tree. It hands that name to Manager.GetResourceStream and parses the stream with external
 * resolution turned off. The XmlDocument getters return the parsed document, while GetFileText and
 * its wrappers return the markup as a string. Exceptions from lookup or parsing are passed on to
 * the caller.
 */
using System;
using System.Xml;

namespace Melrovik.Client.Resource
{
    public class Config
    {
        public static XmlDocument GetMenuDoc(int role)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch external DTDs or entities, so
                // only the embedded stream's content is parsed; each getter sets it before Load.
                doc.XmlResolver = null;
                // The role is written in decimal between two decoded segments, so role 3 and role
                // 30 name different resources.
                doc.Load(Manager.GetResourceStream(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4ATQBlAG4AdQAuAA==") + role.ToString() + StringDecoder.DecodeBase64Text("LgB4AG0AbAA=")));
                return doc;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        public static XmlDocument GetToolBarDoc(int role)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Manager.GetResourceStream(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4AVABvAG8AbABiAGEAcgAuAA==") + role.ToString() + StringDecoder.DecodeBase64Text("LgB4AG0AbAA=")));
                return doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static XmlDocument GetViewPanelDoc(int role)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Manager.GetResourceStream(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4AVgBpAGUAdwBQAGEAbgBlAGwALgA=") + role.ToString() + StringDecoder.DecodeBase64Text("LgB4AG0AbAA=")));
                return doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static XmlDocument GetNaviBarDoc(int role)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Manager.GetResourceStream(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4ATgBhAHYAaQBCAGEAcgAuAA==") + role.ToString() + StringDecoder.DecodeBase64Text("LgB4AG0AbAA=")));
                return doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static XmlDocument GetNaviTreeDoc(int role,string type)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // This name adds a second decoded separator and then the type string verbatim; a
                // null type contributes nothing to the concatenation.
                doc.Load(Manager.GetResourceStream(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUARABlAC4ATgBhAHYAaQBUAHIAZQBlAC4A") + role.ToString() + StringDecoder.DecodeBase64Text("LgA=") + type + StringDecoder.DecodeBase64Text("LgB4AG0AbAA=")));
                return doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Parses the resource named by path and returns InnerXml, which is the markup as
        /// re-serialized by XmlDocument rather than the raw resource bytes.
        /// </summary>
        public static string GetFileText(string path) 
        {
            try
            {
                System.Xml.XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.Load(Manager.GetResourceStream(path));
                return xd.InnerXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static string GetFileText(string format,params object[] args)
        {
            // string.Format runs first, so a format string whose placeholders exceed args throws
            // FormatException before any resource is looked up.
            return GetFileText(string.Format(format, args));
        }

        public static string GetAuthDocXml(int role)
        {
            // Uses the same role-between-segments naming as the XmlDocument getters but returns
            // markup text.
            return GetFileText(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4AQQB1AHQAaABtAGUAdABhAC4A") + role.ToString() + StringDecoder.DecodeBase64Text("LgB4AG0AbAA="));
        }

        public static string GetEnumDocXml()
        {
            return GetFileText(StringDecoder.DecodeBase64Text("LgBJAG4AYwBsAHUAZABlAC4ARQBuAHUAbQBzAC4AeABtAGwA"));
        }
    }
}
