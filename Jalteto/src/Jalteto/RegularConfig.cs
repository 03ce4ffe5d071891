/*
 * Shared regular-expression patterns: the two phone patterns are anchored to the whole string,
 * while the email pattern uses word boundaries and can match inside longer text.
 */
namespace Jalteto
{
    public class RegularConfig
    {
        public RegularConfig()
        {

        }

        public static string phoneRegularShare = "^(1(([35][0-9])|(47)|[8][0126789]))\\d{8}$";
        public static string TelRegularShare = "^0\\d{2,3}(\\-)?\\d{7,8}$";
        public static string emailRegularShare = @"\b([a-zA-Z0-9%_.+\-]+)@([a-zA-Z0-9.\-]+?\.[a-zA-Z]{2,6})\b";

    }
}
