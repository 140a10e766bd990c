/*
 * Reads and writes one charted medication with a slow-release flag, a ceased reason and a grid of
 * administration entries, on top of the fields the base class handles. LoadFromXml and ToXml each
 * run the base step first and then handle this class's own children. The grid goes through
 * ReadXmlAdministrationTable and CreateXmlAdministrationTable. It is stored column first, as
 * [column, row], while the XML nests cells inside rows.
 */
using System.Xml;
using EvleNor.Helpers;
using UnityEngine;
using EvleNor;

namespace SydaNex
{
    public class AU_PBS_Regular_ChartedMedication : Regular_ChartedMedication
    {
        /// <summary>
        /// These are the row and column counts used to walk the grid. Because the array index order
        /// is [column, row], ADMIN_TAB_COLS sizes the first dimension.
        /// </summary>
        public static int ADMIN_TAB_ROWS = 6;
        public static int ADMIN_TAB_COLS = 10;

        public bool slowRelease;
        /// <summary>
        /// Indexed [column, row]: 10 columns by 6 rows, matching ADMIN_TAB_COLS and ADMIN_TAB_ROWS.
        /// </summary>
        public string[,] administrationTable = new string[10, 6];
        public string ceasedReason;

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            slowRelease = XmlHelper.CheckAndSetBool(node, "slowRelease", true, false);

            ceasedReason = XmlHelper.CheckAndSetString(node, "ceasedReason", true);

            ReadXmlAdministrationTable(node.SelectSingleNode("administrationTable"));
        }

        public override XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode ret = base.ToXml(xmlOut);

            ret.AppendChild(xmlOut.CreateSimpleNode("slowRelease", slowRelease.ToString()));

            ret.AppendChild(xmlOut.CreateSimpleNode("ceasedReason", ceasedReason));

            ret.AppendChild(CreateXmlAdministrationTable(xmlOut));

            return ret;
        }

        protected XmlNode CreateXmlAdministrationTable(XmlHelper xmlOut)
        {
            XmlNode global = xmlOut.CreateElement("administrationTable");

            for (int i = 0; i < ADMIN_TAB_ROWS; i++)
            {
                // Writes six row.N elements, each with ten cell.M children. For example, the entry
                // at administrationTable[3, 1] becomes row.1/cell.3.
                XmlNode nRow = xmlOut.CreateElement("row." + i.ToString());
                global.AppendChild(nRow);

                for (int j = 0; j < ADMIN_TAB_COLS; j++)
                {
                    XmlNode nCell = xmlOut.CreateSimpleNode("cell." + j.ToString(), administrationTable[j, i]);

                    nRow.AppendChild(nCell);
                }
            }

            return global;
        }

        protected void ReadXmlAdministrationTable(XmlNode node)
        {
            // A fresh array is made on every read, so any cell missing from the XML is left null
            // rather than keeping an earlier value.
            administrationTable = new string[ADMIN_TAB_COLS, 6];

            if (node != null)
            {
                for (int i = 0; i < ADMIN_TAB_ROWS; i++)
                {
                    XmlNode nRow = node.SelectSingleNode("row." + i.ToString());
                    if (nRow != null)
                    {
                        for (int j = 0; j < ADMIN_TAB_COLS; j++)
                        {
                            XmlNode nCell = nRow.SelectSingleNode("cell." + j.ToString());

                            if (nCell != null)
                            {
                                administrationTable[j, i] = nCell.InnerText;
                            }
                            else
                            {
                                // A missing cell or row is logged and skipped, and reading carries
                                // on with the rest of the grid.
                                Debug.LogError("AU_PBS_Regular_ChartedMedication::ReadXmlAdministrationTable::Could not read administrationTable - invalid Xml structure. row." + i.ToString() + ",cell." + j.ToString() + " was missing.");
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("AU_PBS_Regular_ChartedMedication::ReadXmlAdministrationTable::Could not read administrationTable - invalid Xml structure. row." + i.ToString() + " was missing.");
                    }
                }
            }else
            {
                Debug.LogError("AU_PBS_Regular_ChartedMedication::ReadXmlAdministrationTable::Could not read administrationTable - no administrationTable node was present.");
            }
        }

        public override void CloneFrom(ChartedMedication item)
        {
            base.CloneFrom(item);

            AU_PBS_Regular_ChartedMedication b = item as AU_PBS_Regular_ChartedMedication;

            if (b != null)
            {
                this.slowRelease = b.slowRelease;
                // The array reference is assigned, so both objects then share one grid and a cell
                // change in either shows in the other.
                this.administrationTable = b.administrationTable;
            }
        }
    }
}
