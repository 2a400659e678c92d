using UnityEngine;

public class GameHelper : MonoBehaviour
{
    /// <summary>
    /// Greedy word wrap. A word longer than lineLength is never split. When the first word of a
    /// line already overflows, the wrap emits an empty line before it.
    /// </summary>
    public static string ResolveTextSize(string input, int lineLength)
    {
        string resultString = string.Empty;

        //Split the input into lines
        string[] linesInInput = input.Split('\n');

        foreach (string line in linesInInput)
        {
            //Split the line into words
            string[] wordsInInput = line.Split(' ');

            //Prepare the processed line
            string processedLine = string.Empty;

            //For each word, check where to put a break
            foreach (string word in wordsInInput)
            {
                //Overflow?
                if ((processedLine + " " + word).Length > lineLength)
                {
                    //Yes, add text to string
                    resultString += processedLine + "\n";
                    processedLine = word;
                }
                else
                {
                    //Nope, merge text
                    processedLine = processedLine + " " + word;
                }
            }

            resultString += processedLine + "\n";
        }

        // Drops the final newline, then trims both ends of the whole text. This removes the
        // leading space from the first line only.
        if (resultString.EndsWith("\n"))
            resultString = resultString.Substring(0, resultString.Length - 1).Trim();

        return resultString;
    }
}
