/// <summary>
/// The business sectors a company can belong to: display names and the short codes the backend
/// stores in a company's sector, sector2 and sector3, in one order.
/// </summary>
public static class SectorsArray
{
	public static readonly string[] Sectors = new string[] {
		"Agriculture", "Automotive", "Banking and Finance", "Chemicals", "Construction",
		"Consulting", "Education", "Energy", "Food and Beverage", "Healthcare", "Hospitality",
		"Information Technology", "Logistics", "Manufacturing", "Media", "Mining", "Real Estate",
		"Retail", "Telecommunications", "Textiles", "Tourism"
	};

	public static readonly string[] Abbreviations = new string[] {
		"AGR", "AUT", "FIN", "CHE", "CON", "CNS",
		"EDU", "ENE", "FOO", "HEA", "HOS",
		"ICT", "LOG", "MAN", "MED", "MIN", "REA",
		"RET", "TEL", "TEX", "TOU"
	};
}
