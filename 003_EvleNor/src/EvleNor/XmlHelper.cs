/*
 * Reads typed values out of XML by XPath and falls back to a default when a node is missing or
 * cannot be parsed, so loading code can carry on instead of throwing. The defaults are blank,
 * false, 0 or 0f, or null for child lists. Instance overloads query the document this object has
 * loaded, and static overloads query from a given node. Every shortfall is tallied in one static
 * counter and one static message log that all instances share. Callers can read these after a load
 * to see how many values were defaulted and why.
 */
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;

namespace EvleNor
{
    namespace Helpers
    {
        public class XmlHelper : XmlDocument
        {
            /// <summary>
            /// Resets the shared static tally, so creating a new helper wipes counts and messages
            /// gathered by any earlier one; read them before constructing another.
            /// </summary>
            public XmlHelper()
            {
                errorCount = 0;
                errorMessage = "";
            }

            public static void Log(string message)
            {
                Debug.Log(message);
                // Messages build up newline-separated in the shared static string, across every
                // instance and with no cap, until a constructor resets it.
                errorMessage += message + "\n";
            }

            public static void LogError(string message)
            {
                Debug.LogError(message);
                errorMessage += message + "\n";
            }

            /// <summary>
            /// A node that exists but is empty also returns "", so callers cannot tell it from a
            /// missing one, and only the missing case is counted.
            /// </summary>
            public string CheckAndSetString(string xPathAddr, bool ignoreErrors=false)
            {
                XmlNode xmlNode = this.SelectSingleNode(xPathAddr);
                if (xmlNode != null) {
                    return xmlNode.InnerText;
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetString:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed blank.");
                        errorCount ++;
                    }
                    return "";
                }                
            }

            public bool CheckAndSetBool(string xPathAddr, bool ignoreErrors = false, bool defaultValue = false)
            {
                XmlNode xmlNode = this.SelectSingleNode(xPathAddr);
                if (xmlNode != null) {
                    // Only the text "true" in any letter case gives true; "1", "yes" or " true"
                    // with spaces all give false with no error, and defaultValue applies only when
                    // the node is absent.
                    if (xmlNode.InnerText.ToLower().Equals("true")){
                        return true;
                    }else {
                        return false;
                    }
                } else {
                    if (ignoreErrors == false)
                    {
                        Log("XmlHelper::CheckAndSetString:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed false.");
                        errorCount++;
                    }
                    return defaultValue;
                }
            }

            public static bool CheckAndSetBool(XmlNode fromNode, string xPathAddr, bool ignoreErrors = false, bool defaultValue=false)
            {
                XmlNode xmlNode = fromNode.SelectSingleNode(xPathAddr);
                if (xmlNode != null) {
                    if (xmlNode.InnerText.ToLower().Equals("true")) {
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    if (ignoreErrors == false)
                    {
                        Log("XmlHelper::CheckAndSetString:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed false.");
                        errorCount++;
                    }
                    return defaultValue;
                }                
            }

            public static string CheckAndSetString(XmlNode fromNode, string xPathAddr, bool ignoreErrors=false) {
                XmlNode xmlNode = fromNode.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {
                    return xmlNode.InnerText;
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetString:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed blank string.");
                        errorCount ++;
                    }
                    return "";
                }                
            }

            /// <summary>
            /// There is no ignoreErrors switch here: a missing node is always logged and counted,
            /// and null comes back, so callers must check before iterating.
            /// </summary>
            public static XmlNodeList CheckAndSetChildren(XmlNode fromNode, string xPathAddr) {
                XmlNode xmlNode = fromNode.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {
                    return xmlNode.ChildNodes;
                } else {                    
                    Log("XmlHelper::CheckAndSetChildren:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed null.");
                    errorCount ++;
                    return null;
                }                
            }

            public int CheckAndSetInt(string xPathAddr, bool ignoreErrors = false) {
                XmlNode xmlNode = this.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {
                    int result = 0;
                    // NumberStyles.Any accepts signs, surrounding whitespace, parentheses and
                    // group separators, so "1,000" gives 1000 and "(5)" gives -5; a value like
                    // "12.5" fails and falls through to the 0 default.
                    if (int.TryParse(xmlNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                        return result;
                    } else {
                        LogError("Scenario:: Expected an integer from " + xPathAddr + " but got: " + xmlNode.InnerText + ". Assumed 0.");
                    }
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetInt:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed 0.");                        
                    }
                }
                // Both failure paths reach this point, so a parse failure is counted as well;
                // ignoreErrors silences only the missing-node log line, and the parse-failure
                // error is logged either way.
                if (ignoreErrors == false)
                {
                    errorCount++;
                }
                return 0;
            }

            public static int CheckAndSetInt(XmlNode fromNode, string xPathAddr, bool ignoreErrors = false) {
                XmlNode xmlNode = fromNode.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {
                    int result = 0;
                    if (int.TryParse(xmlNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                        return result;
                    } else {
                        LogError("Scenario:: Expected an integer from " + xPathAddr + " but got: " + xmlNode.InnerText + ". Assumed 0.");
                    }
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetInt:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed 0.");                        
                    }
                }
                if (ignoreErrors == false)
                {
                    errorCount++;
                }
                return 0;
            }

            public float CheckAndSetFloat(string xPathAddr, bool ignoreErrors = false) {
                XmlNode xmlNode = this.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {
                    string before = xmlNode.InnerText;
                    // Commas become dots so a decimal-comma value like "1,5" parses as 1.5; the
                    // swap is logged as an error but not counted, and a value with both separators
                    // such as "1,000.5" becomes "1.000.5" and falls back to 0f.
                    string after = before.Replace(',', '.');
                    if (after!=before) {LogError("Scenario:: Found float " + before + " and replaced it with "+after);}
                    float result = 0f;
                    if (float.TryParse(after, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) {
                        return result;
                    } else {
                        LogError("Scenario:: Expected a float from " + xPathAddr + " but got: " + xmlNode.InnerText +". Assumed 0f.");
                    }
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetFloat:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed 0f.");                        
                    }
                }
                if (ignoreErrors == false)
                {
                    errorCount++;
                }
                return 0f;
            }

            public static float CheckAndSetFloat(XmlNode fromNode, string xPathAddr, bool ignoreErrors=false) {
                // A null starting node is reported straight to the Unity console and returns 0f
                // without touching errorMessage or errorCount.
                if (fromNode == null) { Debug.LogError("XmlHelper::CheckAndSetFloat::" + xPathAddr + "::fromNode was null? Assumed 0f");return 0f; }
                XmlNode xmlNode = fromNode.SelectSingleNode(xPathAddr); 
                if (xmlNode != null) {                    
                    string before = xmlNode.InnerText;
                    string after = before.Replace(',', '.');
                    if (after!=before) {LogError("Scenario:: Found float " + before + " and replaced it with "+after);}
                    float result = 0f;
                    if (float.TryParse(after, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) {
                        return result;
                    } else {
                        LogError("Scenario:: Expected a float from " + xPathAddr + " but got: " + xmlNode.InnerText + ". Assumed 0f");
                    }
                } else {                    
                    if (ignoreErrors==false) {
                        Log("XmlHelper::CheckAndSetFloat:: Failed to interpret xPathAddr: " + xPathAddr + ". Assumed 0f.");                        
                    }
                }
                if (ignoreErrors == false)
                {
                    errorCount++;
                }
                return 0f;
            }

            /// <summary>
            /// The element belongs to this document but is not attached anywhere; the caller must
            /// append it to a parent.
            /// </summary>
            public XmlNode CreateSimpleNode(string name, string value) {
                XmlNode node = CreateElement(name);
                node.InnerText = value;
                return node;
            }

            /// <summary>
            /// element needs an attribute collection, as elements from CreateSimpleNode have, and
            /// the attribute is created on this document.
            /// </summary>
            public void AddAttribute(XmlNode element, string name, string value){
                XmlAttribute a = CreateAttribute(name);
                a.Value = value;
                element.Attributes.Append(a);
            }

            /// <summary>
            /// Because this is static, all helpers and both overload families add to one tally.
            /// </summary>
            public static int errorCount = 0;
            public static string errorMessage = "";
        }
    }
}
