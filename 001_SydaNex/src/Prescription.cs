/*
 * Holds one prescription form: the prescriber's details, the patient's details, and the product,
 * quantity, repeats and directions. It also moves the form to and from XML. A prescription can be
 * filled in three ways. The field initialisers give a default form, SetParameters sets nearly
 * every field at once, and LoadFromXml reads a saved node and finds the product by its id in the
 * shared product database. ToXml writes the product back only as that id, so loading after saving
 * depends on the product database still holding that id.
 */
using UnityEngine;
using System.Xml;
using SydaNex.Helpers;
using EvleNor.Helpers;
using System.Globalization;

namespace SydaNex
{
    public class Prescription : ScriptableObject
    {
        public int id;
        /// <summary>
        /// Stored as a count of days, not as a date.
        /// </summary>
        public int days_since_script_issued;
        public TakeableProduct product;
        public int quantity;
        public int repeats;
        public bool unlocked;
        public string prescription_class = "";

        public string prescriber = "Dr M Bloggs";
        public string prescriber_no = "12345";
        public string address1 = "The Clinic";
        public string address2 = "";

        public string patient_medicare = "12345";
        public string patient_name = "J O";
        public string patient_address1 = "1 Street St";
        public string patient_address2 = "";

        public enum PRESCRIPTION_TYPE { PBS = 1, RPBS = 2 }
        /// <summary>
        /// Holds the enum's number rather than the enum itself: 1 for PBS, 2 for RPBS.
        /// </summary>
        public int prescription_type = 1;
        public string directions = "1 d";

        public bool substitution_permitted = true;
        public string prescriber_phone = "123456";
        public string prescriber_qualification = "MBBS";

        public Prescription()
        {

        }

        /// <summary>
        /// Sets every field except prescriber_phone and unlocked, which keep their current values.
        /// </summary>
        public void SetParameters(int id, string prescriber, string prescriber_no, string address1, string address2, string patient_medicare, string patient_name, int days_since_script_issued,
            TakeableProduct product, string directions, int quantity, int repeats, bool substitution_permitted, string patient_address1, string patient_address2,
            int prescription_type, string prescriber_qualification, string prescription_class)
        {
            this.id = id;
            this.prescriber = prescriber;
            this.prescriber_no = prescriber_no;
            this.address1 = address1;
            this.address2 = address2;
            this.patient_medicare = patient_medicare;
            this.patient_name = patient_name;
            this.days_since_script_issued = days_since_script_issued;
            this.product = product;
            this.directions = directions;
            this.quantity = quantity;
            this.repeats = repeats;
            this.substitution_permitted = substitution_permitted;

            this.patient_address1 = patient_address1;
            this.patient_address2 = patient_address2;
            this.prescription_type = prescription_type;
            this.prescriber_qualification = prescriber_qualification;
            this.prescription_class = prescription_class;
        }


        public void LoadFromXml(XmlNode node)
        {
            // The @ prefix reads id and class as attributes of the node, matching the attributes
            // that ToXml writes.
            this.id = XmlHelper.CheckAndSetInt(node, "@id");
            this.prescription_class = XmlHelper.CheckAndSetString(node, "@class");

            this.prescriber = XmlHelper.CheckAndSetString(node, "prescriber");
            this.prescriber_no = XmlHelper.CheckAndSetString(node, "prescriber_no", true);
            this.address1 = XmlHelper.CheckAndSetString(node, "address1", true);
            this.address2 = XmlHelper.CheckAndSetString(node, "address2", true);

            this.patient_medicare = XmlHelper.CheckAndSetString(node, "patient_medicare", true);
            this.patient_name = XmlHelper.CheckAndSetString(node, "patient_name");

            this.days_since_script_issued = XmlHelper.CheckAndSetInt(node, "days_since_script_issued");

            string productID = XmlHelper.CheckAndSetString(node, "product_id");
            // The product is looked up by id in PharmacyGlobals.productDatabase, so that database
            // must be filled before prescriptions are loaded.
            this.product = PharmacyGlobals.productDatabase.FindById(productID);

            this.directions = XmlHelper.CheckAndSetString(node, "directions");

            this.quantity = XmlHelper.CheckAndSetInt(node, "quantity", true);
            this.repeats = XmlHelper.CheckAndSetInt(node, "repeats", true);
            // The field's initial value is true, but a missing substitution_permitted element
            // loads as false.
            this.substitution_permitted = XmlHelper.CheckAndSetBool(node, "substitution_permitted", true, false); // default false

            this.prescription_type = XmlHelper.CheckAndSetInt(node, "prescription_type", true);
            this.patient_address1 = XmlHelper.CheckAndSetString(node, "patient_address1", true);
            this.patient_address2 = XmlHelper.CheckAndSetString(node, "patient_address2", true);
            this.prescriber_phone = XmlHelper.CheckAndSetString(node, "prescriber_phone", true);
            this.prescriber_qualification = XmlHelper.CheckAndSetString(node, "prescriber_qualification", true);
        }

        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode el = xmlOut.CreateElement("prescription");
            // id and class are written as attributes; everything else is written as child
            // elements.
            xmlOut.AddAttribute(el, "id", id.ToString());
            xmlOut.AddAttribute(el, "class", prescription_class);

            // With no product, the product_id element is left out.
            if (this.product != null)
            {
                el.AppendChild(xmlOut.CreateSimpleNode("product_id", product.id));
            }

            el.AppendChild(xmlOut.CreateSimpleNode("prescriber", this.prescriber));
            el.AppendChild(xmlOut.CreateSimpleNode("prescriber_no", this.prescriber_no));
            el.AppendChild(xmlOut.CreateSimpleNode("address1", this.address1));
            el.AppendChild(xmlOut.CreateSimpleNode("address2", this.address2));
            el.AppendChild(xmlOut.CreateSimpleNode("patient_medicare", this.patient_medicare));
            el.AppendChild(xmlOut.CreateSimpleNode("patient_name", this.patient_name));
            
            el.AppendChild(xmlOut.CreateSimpleNode("patient_address1", this.patient_address1));
            el.AppendChild(xmlOut.CreateSimpleNode("patient_address2", this.patient_address2));
            el.AppendChild(xmlOut.CreateSimpleNode("prescription_type", this.prescription_type.ToString()));

            // Integers use format f0 with the invariant culture, which gives plain digits such as
            // "14".
            el.AppendChild(xmlOut.CreateSimpleNode("days_since_script_issued", this.days_since_script_issued.ToString("f0", CultureInfo.InvariantCulture)));

            el.AppendChild(xmlOut.CreateSimpleNode("directions", this.directions));

            el.AppendChild(xmlOut.CreateSimpleNode("quantity", this.quantity.ToString("f0", CultureInfo.InvariantCulture)));
            el.AppendChild(xmlOut.CreateSimpleNode("repeats", this.repeats.ToString("f0", CultureInfo.InvariantCulture)));
            // bool.ToString writes "True" or "False".
            el.AppendChild(xmlOut.CreateSimpleNode("substitution_permitted", this.substitution_permitted.ToString()));
            el.AppendChild(xmlOut.CreateSimpleNode("prescriber_phone", this.prescriber_phone));
            el.AppendChild(xmlOut.CreateSimpleNode("prescriber_qualification", this.prescriber_qualification));
            return el;
        }
    }
}
