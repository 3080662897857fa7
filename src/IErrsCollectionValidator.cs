/*
 * Read-only contract that pairs a boolean validity flag with a collection of error message
 * strings.
 */
using SolviTec.KorpeTreking;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SolviTec
{
    public interface IErrsCollectionValidator
    {
        bool isValid { get; }
        ICollection<string> Errors { get; }
    }

}
