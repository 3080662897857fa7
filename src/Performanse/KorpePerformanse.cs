using SolviTec.KorpeTreking;
using System.ComponentModel.DataAnnotations;

namespace SolviTec.Performanse
{
}
