/*
 * A plain holder for a pair of strings, Value and Text.
 */
namespace QuadeVan.Controllers
{
    class getDetailsPeriodo
    {
        public string Value { get; set; }
        public string Text { get; set; }

    }
}
