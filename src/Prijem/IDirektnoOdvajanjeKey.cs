/*
 * Contract for a single settable int key named doID.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace SolviTec.Prijem
{
    public interface IDirektnoOdvajanjeKey { int doID { get; set; } }

}
