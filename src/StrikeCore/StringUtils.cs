using System.Text.RegularExpressions;

namespace StrikeCore
{
    public static class StringUtils
    {
        /// <summary>The last number in a build string ("v1.0.0.4080-final" gives 4080); 0 when there is none.</summary>
        public static int ExtractCommitId(string build)
        {
            MatchCollection numbers = Regex.Matches(build ?? "", "[0-9]+");
            return numbers.Count == 0 ? 0 : int.Parse(numbers[numbers.Count - 1].Value);
        }
    }
}
