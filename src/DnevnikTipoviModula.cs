namespace SolviTec
{
    public class DnevnikTipoviModula
    {
        /// <summary>
        /// Module kinds logged with a user session (tmTipID).
        /// </summary>
        public enum TIPOVIMODULA : short { prijem = 1, otprema = 2, odvajanje = 3, ulaganje = 4, popis = 5 }
    }
}
