using UnityEngine;

public class GameHelper : MonoBehaviour
{
    /// <summary>
    /// Greedy word wrap. A word longer than lineLength is never split; it stands on a line of its
    /// own.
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
                if (processedLine.Length > 0 && (processedLine + " " + word).Length > lineLength)
                {
                    //Yes, add text to string
                    resultString += processedLine + "\n";
                    processedLine = word;
                }
                else
                {
                    //Nope, merge text
                    processedLine = processedLine.Length > 0 ? processedLine + " " + word : word;
                }
            }

            resultString += processedLine + "\n";
        }

        // Drops the final newline, then trims both ends of the whole text.
        if (resultString.EndsWith("\n"))
            resultString = resultString.Substring(0, resultString.Length - 1).Trim();

        return resultString;
    }
}
