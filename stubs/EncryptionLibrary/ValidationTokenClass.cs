// Stand-in for the maker's validation-token library, which can't be had. A validation token is the maker's
// access key, in the maker's own format and with the maker's own key, so this stand-in accepts no token.
using MUDLibrary;

namespace EncryptionLibrary
{
    public static class ValidationTokenClass
    {
        public static MUDSerialEntryModel ExpandValidationToken(string validationToken)
        {
            return null;
        }
    }
}
