/*
 * Runs a free-text search over products, ATC code descriptions and generic names each time the
 * search field changes, and lists the hits through the results populator. The three flags choose
 * which sources are searched, and product hits are further limited to enabled shelves. Picking a
 * result shows it, hides the list, empties the field and passes the choice on to the populator
 * given in SetupForm, if there is one.
 */
using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace SydaNex;

/// <summary>
/// Handles searching through the product database
/// </summary>
public class ProductSearchForm : MonoBehaviour, IProductDatabasePopulator
{
	public InputField           searchInput;
	public GameObject           resultsBox;
	public ProductSearchResultsPopulator resultsPopulator;
	public Text                 searchErrorText;
	public Text                 selectedResultText;

	//Determines what type of products we're going to bring up
	public bool                 searchATC        = true;
	public bool                 searchGeneric    = true;
	public bool                 searchProducts   = true;
	/// <summary>
	/// Indexed by a product's shelf number; an empty array is replaced in Awake by ten enabled
	/// shelves.
	/// </summary>
	public bool[]               shelvesToUse     = new bool[] { };

	protected IProductDatabasePopulator requesting;

	protected virtual void Awake()
	{
		if (shelvesToUse.Length == 0)
		{
			Debug.LogWarning("ProductSearchForm::Awake::This product search form does not have its shelves to use defined, defaulting to all!",
			             this);
			shelvesToUse = new bool[10];
			for (int i = 0; i < 10; i++)
			{
				shelvesToUse[i] = true;
			}
		}
	}

	public void SetupForm(IProductDatabasePopulator requesting=null)
	{
		this.requesting = requesting;
		searchInput.text     = "";
		selectedResultText.text = SafeLocalize.Localize("Menus/Product DB/Product search placeholder");
		searchInput.onValueChanged.AddListener(delegate(string s)
		{
			// Clearing the field runs no search and leaves the list as it is, which is also what
			// happens when a selection empties the field.
			if (s != "")
				//input changed
			{
				//Clear transform children
				resultsPopulator.ClearTransform();

				//Open results box
				resultsBox.SetActive(true);

				//Search by name/code
				List<TakeableProduct> names = new List<TakeableProduct>();
				if (searchProducts)
				{
					names = SearchProduct(s);
				}
				
				List<KeyValuePair<string, string>> atcs = new List<KeyValuePair<string, string>>();
				if (searchATC)
				{
					atcs = SearchATCCodes(s);
				}

				List<string> generics = new List<string>();
				if (searchGeneric)
				{
					generics = SearchGeneric(s);
				}

				string errorstring = "";
				// The count covers all three sources; for example, 37 hits with a maximum of 30
				// shows the excess message, yet all 37 are still populated.
				int count = atcs.Count + names.Count + generics.Count;
				if (count == 0)
				{
					errorstring = LocalizationManager.GetTranslation("ErrorMessage/No products found");
				}

				if (count > resultsPopulator.maxResults)
				{
					errorstring = count.ToString() +
					              LocalizationManager.GetTranslation("ErrorMessage/Inventory excess matches");
				}

				SetProductSearchErrorText(errorstring);

				// The order of these calls sets the display order: products, then ATC codes, then
				// generics.
				resultsPopulator.Populate(names, this);
				resultsPopulator.Populate(atcs, this);
				resultsPopulator.Populate(generics, this);
				//This function may be redefined in derived classes
				resultsPopulator.AddMissingProductButton();
			}
		});

		resultsPopulator.ClearTransform();
	}

	//Searches just ATC codes
	public List<KeyValuePair<string, string>> SearchATCCodes(string searchText)
	{
		List<KeyValuePair<string, string>> newMatchATC = new List<KeyValuePair<string, string>>();

		// Search text shorter than two characters finds nothing.
		if (searchText == "" || searchText.Length < 2)
		{
			return newMatchATC;
		}

		foreach (KeyValuePair<string, string> kvp in ATCCode.allATCCodes)
		{
			string desc = kvp.Value;
			// Every space-separated word must appear in the description, ignoring case, so "para
			// tab" needs both words; two spaces in a row give an empty word, which matches any
			// description.
			string[] split = searchText.Split(' ');
			int matches = 0;
			foreach (string s in split)
			{
				if (desc.ToLower().Contains(s.ToLower()))
				{
					matches += 1;
				}
			}
			if (matches >= split.Length)
			{
				newMatchATC.Add(kvp);
			}
		}

		return newMatchATC;
	}

	public void SetSelectedATCCode(KeyValuePair<string, string> kvp)
	{
		selectedResultText.text = "[" + kvp.Key + "] " + kvp.Value;
		resultsBox.SetActive(false);
		searchInput.text = "";
		if (requesting != null)
		{
			requesting.SetSelectedATCCode(kvp);
		}
	}

	//searches products
	public List<TakeableProduct> SearchProduct(string searchText)
	{
		List<TakeableProduct> newMatchProd = new List<TakeableProduct>();

		if (searchText == "" || searchText.Length < 2)
		{
			return newMatchProd;
		}

		foreach (KeyValuePair<string, TakeableProduct> kvp in PharmacyGlobals.productDatabase.AllProducts)
		{
			TakeableProduct tp = kvp.Value;
			string[] split = searchText.Split(' ');
			int matches = 0;
			foreach (string s in split)
			{
				// A word counts if it is in either the name or the examine text, so different
				// words may match different fields.
				if (tp.objectName.ToLower().Contains(s.ToLower()) ||
				    tp.examineText.ToLower().Contains(s.ToLower()))
				{
					matches += 1;
				}
			}

			// Shelf filtering happens after word matching, using the product's shelf as an index.
			if (shelvesToUse[tp.shelf] && matches >= split.Length)
			{
				newMatchProd.Add(tp);
			}
		}

		return newMatchProd;
	}

	public void SetSelectedProduct(TakeableProduct tp)
	{
		if (tp != null)
		{
			selectedResultText.text = tp.objectName;
			resultsBox.SetActive(false);
			if (requesting != null)
			{
				requesting.SetSelectedProduct(tp);
			}
		}
		else
		{
			// A null product resets the display text and is not passed on.
			selectedResultText.text = "click here to search";
		}

		searchInput.text = "";
	}

	//searches ATC Code (DESCRIPTION) for generic
	public List<string> SearchGeneric(string searchText)
	{
		List<string> newMatchProd = new List<string>();

		if (searchText == "" || searchText.Length < 2)
		{
			return newMatchProd;
		}

		foreach (KeyValuePair<string, string> kvp in ATCCode.generics)
		{
			string desc = kvp.Value;
			string[] split = searchText.Split(' ');
			int matches = 0;
			foreach (string s in split)
			{
				if (desc.ToLower().Contains(s.ToLower()))
				{
					matches += 1;
				}
			}

			if (matches >= split.Length)
			{
				// Only the description is kept, not its key.
				newMatchProd.Add(desc);
			}
		}

		return newMatchProd;
	}

	public void SetSelectedGeneric(string s)
	{
		selectedResultText.text = s;
		resultsBox.SetActive(false);
		searchInput.text = "";
		if (requesting != null)
		{
			requesting.SetSelectedGeneric(s);
		}
	}

	protected void SetProductSearchErrorText(string s)
	{
		searchErrorText.text = s;
	}
}
