/*
 * Two validators nested in a container class; each adds one message to the inherited error list
 * and returns false on the first check that fails.
 */
using System;

namespace SolviTec
{
    public class KorisniciValidation
    {
        public class GeneralValidator : ErrsCollectionValidator
        {
            public Boolean Validate(String text)
            {
                // Whitespace-only text counts as empty; when NazivPolja is set, it goes into the
                // message with a space on each side.
                if (text == null || text.Trim() == String.Empty)
                {
                    this.Errors.Add("Polje" + (this.NazivPolja != null ? " " + this.NazivPolja + " " : "")  + "nije popunjeno.");
                    return false;
                }
                return true;
            }
        }

        public class PasswordValidator : ErrsCollectionValidator
        {
            public Boolean Validate(String pass1, String pass2)
            {
                if (String.IsNullOrWhiteSpace(pass1) || String.IsNullOrWhiteSpace(pass2))
                {
                    this.Errors.Add("Nisu popunjene lozinke.");
                    return false;
                }
                if (pass1 != pass2)
                {
                    this.Errors.Add("Lozinke se ne slažu.");
                    return false;
                }
                // Reached only when both passwords match, so checking pass1 covers both; for
                // example a 7-character password fails and an 8-character one passes.
                if (pass1.Length < 8)
                {
                    this.Errors.Add("Lozinka mora biti duža od 7 karaktera.");
                    return false;
                }
                return true;
            }
        }
    }
}
