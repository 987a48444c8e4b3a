/*
 * Pairs a name with a text value; the constructor sets both, and public setters allow later
 * changes.
 */
namespace PersonalBudget
{
    public class Item
    {
        public string Name { get; set; }
        /// <summary>
        /// Kept as text, unchecked and unparsed here.
        /// </summary>
        public string Value { get; set; }

        public Item(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
