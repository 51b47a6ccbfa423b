/*
 * Adds a menu action that imports documents from an export file into the current Soneta session.
 * The action first checks the add-in licence and then builds ImportParam from stored settings. It
 * fills an OdczytZPliku from the chosen file and passes the reader, the settings and the session
 * to the SubiektToEnova constructor. It then asks whether to save, and the session is saved only
 * if the user answers yes. ImportSubiektParams supplies the file path through a file dialog and
 * remembers the folder of the last chosen file in a global setting.
 */
using System;
using System.Text;
using Soneta.Business.Licence;
using MigratorSubToEnova.BaseClasses;
using Soneta.Types;
using MigratorSubToEnova.SubiektOdczyt;
using MigratorSubToEnova.SubiektToEnova;
using Soneta.Business;
using Soneta.Business.UI;

namespace MigratorSubToEnova.Import.Extender
{
    class ImportSubiektWorker
    {

        [Context]
        public Session session { get; set; }

        [Context]
        public ImportSubiektParams @params { get; set; }
        
        [Action("/&Mivono/&Import z Subiekta",
           Description = "Import dokumentów z Subiekta",
           Priority = 2,
           Mode = ActionMode.SingleSession,
           Target = ActionTarget.Menu,
           Icon = ActionIcon.Shortcut)]
        public MessageBoxInformation start()
        {
            byte[] licencePublicKey = Encoding.ASCII.GetBytes("LICENCE_PUBLIC_KEY_PLACEHOLDER");

            // The licence check runs before any settings are read or the file is opened.
            session.Login.CheckAddinLicence("Mivono sp. z o.o.", "MigratorSubToEnova", licencePublicKey, Date.Today, true);
            OdczytZPliku odczyt = new OdczytZPliku();
            ImportParam p = new ImportParam(session);
            // The same ImportParam instance goes to both the reader and the converter, so both see
            // the settings loaded once above.
            odczyt.odczyt(this.@params.Plik, p);
            SubiektToEnova.SubiektToEnova subiektToEnova = new SubiektToEnova.SubiektToEnova(p, odczyt, session);
            // Nothing is saved until the user confirms; the no answer returns a message and leaves
            // the session unsaved.
            return new MessageBoxInformation("Zapisać zaimportowane dane ?")
            {
                Text = @"Przetwarzanie dnych zakończone. Szczegóły w logu. Zapisać zaimportowane dane ? ", 
                YesHandler = () => 
                {
                    try
                    {
                        this.session.Save();
                    }
                    catch (Exception ex)
                    {
                        // A save failure is returned to the user as text instead of being thrown
                        // out of the handler.
                        return String.Format("Wystąpił błąd \n{0} ", ex.Message);
                      
                    }
                   return "Import danych".msg( "Import zakończony. Szczegóły w logu", MessageBoxInformationType.Information);
                 },
                NoHandler = () => "Operacja przerwana przez użytkownika ",
            };
        }
    }
    public class ImportSubiektParams:ContextBase
    {
        Session session;
        /// <summary>
        /// Zmienna przechowala pobrany plik ....
        /// </summary>
        string plik;
        public ImportSubiektParams(Context context) : base(context) 
        {
            // This is its own session created from the login, separate from the action's session,
            // and it is used only to read and store the last folder.
            session = context.Login.CreateSession(false, true);
        }
        public string Plik
        {
            get
            {
                return plik;
            }
            set
            {
                plik = value;
                int indeksOstatniegoZnaku = plik.LastIndexOf('\\') + 1;
                string path = value.Remove(indeksOstatniegoZnaku, value.Length - indeksOstatniegoZnaku);
                
                StaticFunction.SetValue<string>(session, "LastPathOfSubiektMigrator", path, Soneta.Config.AttributeType.Global);
                // The setting is saved every time a file is picked, so later dialogs open in that
                // folder.
                session.Save();

            }
        }

        public Object GetListPlik()
        {
            string path = StaticFunction.GetValue<string>(session, "LastPathOfSubiektMigrator", "");
            return new FileDialogInfo
            {
                Title = "Wybierz plik",
                InitialDirectory = path == "" ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : path,
            };
        }
    }
}
