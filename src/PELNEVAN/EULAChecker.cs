/*
 * Requires license acceptance before the program continues: Check asks RegistryUtils whether
 * agreement was stored, shows EULAForm if not, stores agreement on OK and throws NoEULAException
 * for any other dialog result.
 */
using System;
using System.Windows.Forms;

namespace PELNEVAN
{
    public class NoEULAException : Exception
    {
        public NoEULAException()
        {
        }
    }

    public static class EULAChecker
    {
        public static void Check()
        {

            // Both settings must be applied before the first window is created, so they come
            // before EULAForm is shown.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            //Check if we agreed to a EULA
            bool agreedEULA = false;
            if (!Fences.RegistryUtils.IsEULAAgreed())
            {
                //Show EULA
                EULAForm f = new EULAForm();
                if (f.ShowDialog() == DialogResult.OK)
                {
                    Fences.RegistryUtils.SetEULAAgreed();
                    agreedEULA = true;
                }
            }
            else
            {
                agreedEULA = true;
            }
            if (!agreedEULA)
            {
                throw new NoEULAException();
            }
        }
    }
}
