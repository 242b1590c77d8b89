/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace LanguageLibrary {
    class LanguageLibrary {
        public LanguageLibrary() {
        }
    }
}
