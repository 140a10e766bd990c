/*
 * Contract for being handed a selected product, an ATC code key-value pair or a generic name.
 */
using SydaNex;
using System.Collections.Generic;

public interface IProductDatabasePopulator
{
	void SetSelectedProduct(TakeableProduct tp);
	void SetSelectedATCCode(KeyValuePair<string, string> kvp);
	void SetSelectedGeneric(string s);
}
