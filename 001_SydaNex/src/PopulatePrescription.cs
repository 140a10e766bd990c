/*
 * Fills a prescription form's named child text fields from one Prescription.
 */
using EvleNor;
using System;
using UnityEngine;
namespace SydaNex {
public class PopulatePrescription : MenuPopulator
{

	public void Populate(Prescription p)
	{
		// A missing product only raises an error message; the form is still filled, with an empty
		// product name.
		if (p.product == null)
		{
			Menu.DisplayErrorMessage("The prescription has an invalid product code. This must be fixed in the scenario editor.", "Error", false);
		}


		SetChildText(gameObject, "DoctorName", p.prescriber);
		SetChildText(gameObject, "DoctorAddress1", p.address1);
		SetChildText(gameObject, "DoctorAddress2", p.address2);
		SetChildText(gameObject, "DoctorPhone", p.prescriber_phone);
		SetChildText(gameObject, "PrescriberNo", p.prescriber_no);
		SetChildText(gameObject, "PatientMedicare", p.patient_medicare);
		SetChildText(gameObject, "PatientName", p.patient_name);
		SetChildText(gameObject, "PatientAddress1", p.patient_address1);
		SetChildText(gameObject, "PatientAddress2", p.patient_address2);
		// Always day-first regardless of region; days_since_script_issued 7 gives the date a week
		// before today.
		SetChildText(gameObject, "Date", System.DateTime.Today.AddDays(-p.days_since_script_issued).ToString("dd/MM/yyyy"));
		// Both boxes are cleared and then marked "X" for the matching type only for the "au"
		// class; other classes leave these fields untouched.
		if (p.prescription_class == "au")
        {
            SetChildText(gameObject, "PBS", "");
            SetChildText(gameObject, "RPBS", "");
            if (p.prescription_type == (int)Prescription.PRESCRIPTION_TYPE.PBS)
            {
                SetChildText(gameObject, "PBS", "X");
            }
            if (p.prescription_type == (int)Prescription.PRESCRIPTION_TYPE.RPBS)
            {
                SetChildText(gameObject, "RPBS", "X");
            }
        }
       
		SetChildText(gameObject, "ProductName", p.product != null ? p.product.objectName : "");
		// The box is marked when substitution is not permitted and blank when it is.
		if (p.substitution_permitted)
		{
			SetChildText(gameObject, "GenericAllowed", "");
		}
		else
		{
			SetChildText(gameObject, "GenericAllowed", "X");
		}
		SetChildText(gameObject, "UsageInstructions", p.directions);
		SetChildText(gameObject, "Repeats", p.repeats.ToString());
		SetChildText(gameObject, "Quantity", p.quantity.ToString());
		// The prescriber's name fills the signature and second name fields as well.
		SetChildText(gameObject, "DoctorSignature", p.prescriber);
		SetChildText(gameObject, "DoctorName2", p.prescriber);
		SetChildText(gameObject, "DoctorQualification", p.prescriber_qualification);
	}

}}
