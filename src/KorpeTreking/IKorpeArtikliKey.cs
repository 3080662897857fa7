/*
 * Contract for a two-part key made of a short kpID and an int artID, both settable.
 */
using System.ComponentModel.DataAnnotations;
using BasicUtils;
using System.Data.Entity.Core.Objects.DataClasses;

namespace SolviTec.KorpeTreking
{
    public interface IKorpeArtikliKey
    {
        short kpID { get; set; }
        int artID { get; set; }
    }
}
