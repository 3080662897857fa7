using BasicUtils;
using System;
using System.Data.Common;
using System.Data.Entity;

namespace SolviTec.Zadaci
{
    /// <summary>
    /// Agregat porudžbine sa min i max nivoom zaduženja.
    /// </summary>
    public class PorudzbineZadaciAgregat
    {
        /// <summary>
        /// Porudžbina za zaduživanje
        /// </summary>
        public PorudzbineSignalling porudzbina { set; get; }
        /// <summary>
        /// Max nivo zaduženja
        /// </summary>
        public byte? maxStatus { set; get; }
        /// <summary>
        /// Min nivo zaduženja
        /// </summary>
        public byte? minStatus { set; get; }

        public byte[] minZversion { set; get; }
        public byte[] maxZversion { set; get; }
        /// <summary>
        /// Broj linije za koju se zadužuje ako su svi zadaci na istoj liniji; null ako nema nijednog zadatka ili ako ih ima više linija
        /// </summary>

        public int? linija { set; get; }

        public decimal? pikova { set; get; }
        /// <summary>
        /// Ukupna masa
        /// </summary>
        public decimal? ukMasa { set; get; }
        /// <summary>
        /// Servisni flag; da li u zadacima za porudžbinu sadrži bar jedan zadatak
        /// </summary>
        public bool imaZadataka { set; get; }
        /// <summary>
        /// Servisni flag; da li u porudžbini ima nedodeljenih zadataka
        /// </summary>
        public bool imaNedodeljenih { set; get; }

        /// <summary>
        /// Naziv statusa zaduženja
        /// </summary>
        public string status
        {
            // A missing minimum status is reported as Nov; otherwise the name comes from the
            // highest status, so the text shows how far the furthest task has progressed.
            get
            {
                if (!minStatus.HasValue)
                {
                    return StatusiEnum.ESTATZAD.Nov.ToString();
                }
                    else
                    {
                        // Any exception while getting or naming the status, including reading
                        // maxStatus when it has no value, yields the text "GREŠKA" instead of
                        // propagating.
                        try
                        {
                            // Enum.GetName returns null when the byte matches no ESTATZAD member,
                            // so the property can return null here.
                            return Enum.GetName(typeof(StatusiEnum.ESTATZAD), maxStatus.Value);
                        }
                        catch (Exception)
                        {
                            return "GREŠKA";
                        }
                    }
            }

        }
    }
}
