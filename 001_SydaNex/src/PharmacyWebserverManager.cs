/*
 * Each public method builds a request against ApiCallBaseUrl, starts its QueryServer coroutine on
 * this component and returns the request straight away while the query is still running. Callers
 * poll or wait on the returned object for status and payload. The class also overrides the
 * production server address of the base WebserverManager.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;

namespace SydaNex
{
	public class PharmacyWebserverManager : WebserverManager 
	{
		private const string PharmProdWebserverUrl = "https://www.simserver.example/";
		protected override string ProductionServerUrl
		{
			get
			{
				return PharmProdWebserverUrl;
			}
		}

		public GetDatabaseRequest GetProductDatabase(string region)
		{
			GetDatabaseRequest gdr = new GetDatabaseRequest(this.ApiCallBaseUrl, region);
			
			this.StartCoroutine(gdr.QueryServer());
			
			return gdr;
		}
				
		public GetDatabaseManifestRequest GetDatabaseManifest()
		{
			GetDatabaseManifestRequest gdmr = new GetDatabaseManifestRequest(this.ApiCallBaseUrl);
			
			this.StartCoroutine(gdmr.QueryServer());

			return gdmr;
		}

		public GetDrugFormsRequest GetDrugForms()
		{
			GetDrugFormsRequest gdfr = new GetDrugFormsRequest(this.ApiCallBaseUrl);
			
			this.StartCoroutine(gdfr.QueryServer());
			
			return gdfr;
		}
		
		public GetDrugFormsVersionRequest GetDrugFormsVersion()
		{
			GetDrugFormsVersionRequest gdfvr = new GetDrugFormsVersionRequest(this.ApiCallBaseUrl);
			
			this.StartCoroutine(gdfvr.QueryServer());
			
			return gdfvr;
		}
		
		public SuggestProductDeleteRequest SuggestProductDeleteRequest(string productID, string reason)
		{
			SuggestProductDeleteRequest spdr = SydaNex.SuggestProductDeleteRequest.Create (this.ApiCallBaseUrl, productID, reason);
			
			this.StartCoroutine(spdr.QueryServer());
			
			return spdr;

		}

		public SuggestProductUpdateRequest SuggestProductUpdateRequest(string reason, TakeableProduct tp)
		{
			SuggestProductUpdateRequest supdr = SydaNex.SuggestProductUpdateRequest.Create (this.ApiCallBaseUrl, tp, reason);
			
			this.StartCoroutine(supdr.QueryServer());
			
			return supdr;
		}

		/// <summary>
		/// Unlike the delete and update suggestions, this method builds the POST form itself. It
		/// adds the reason field first and then the product's own fields through CreatePostData,
		/// whose returned form replaces the local one.
		/// </summary>
		public SuggestProductAddRequest SuggestProductAddRequest(string reason, TakeableProduct tp)
		{
			WWWForm form = new WWWForm();
			form.AddField("reason", reason);
			form = tp.CreatePostData(form);

			SuggestProductAddRequest sar = new SuggestProductAddRequest(this.ApiCallBaseUrl, form);
			sar.newTP = tp;

			this.StartCoroutine(sar.QueryServer());
			
			return sar;
		}
	}
}
