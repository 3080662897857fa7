/*
 * Base for validators that collect error messages: subclasses append to the shared list, and
 * isValid reports true only while that list is empty.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public abstract class ErrsCollectionValidator : IErrsCollectionValidator
    {
        public bool isValid
        {
            get
            {
                return this._errors.Count == 0;
            }
        }

        public ICollection<String> Errors
        {
            get
            {
                return this._errors;
            }
        }

        public string NazivPolja { get; set; }

        protected ICollection<string> _errors = new List<String>();
    }
}
