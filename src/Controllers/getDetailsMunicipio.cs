/*
 * Pairs an integer value with a text string, with no logic.
 */
namespace QuadeVan.Controllers
{
    class getDetailsMunicipio
    {
        public int Value { get; set; }
        public string Text { get; set; }

    }
}
