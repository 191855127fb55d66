// Stand-in (not project code) for the widget host's Newgen.Base library: the host's settings
// that widgets read, here only the user interface language.
namespace Newgen.Base
{
    public static class E
    {
        public static string Language = "en-US";
    }
}
