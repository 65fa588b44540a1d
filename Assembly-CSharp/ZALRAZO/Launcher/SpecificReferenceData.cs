/*
 * Pairs an application identifier with a list of partner strings, which starts empty.
 */
using System.Collections.Generic;

namespace ZALRAZO.Launcher
{
    class SpecificReferenceData
    {
        public int applicationID;
        public List<string> partners;

        public SpecificReferenceData(int applicationID)
        {
            this.applicationID = applicationID;
            this.partners = new List<string>();
        }
    }
}
