/*
 * Declares a contract for reading a file into a target count, spacing, start position and list of
 * run values.
 */
using System.Collections.Generic;

namespace IXDELIA.PriraDex.Functions.Common
{
    public interface IFileParser
    {
        void ReadFile(string fileName, out int targetNum, out double interval, out double startPosition, out List<double> runData);
    }
}
