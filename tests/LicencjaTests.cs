/*
 * Checks that the menu action registered by the import assembly refuses to run without a licence,
 * and expects "Brak licencji".
 */
using System;
using System.Linq;
using System.Reflection;
using MigratorSubToEnova.Import.Extender;
using Soneta.Business;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MigratorSubToEnovaTesty
{
    public class LicencjaTests
    {
        [Fact]
        public void Akcja_menu_uruchomiona_przez_rejestracje_odmawia_bez_licencji()
        {
            var login = new Login();
            Type typ = typeof(ImportParam).Assembly.GetCustomAttributes<WorkerAttribute>()
                .Select(w => w.WorkerType).Single(t => t.GetMethods().Any(m => m.IsDefined(typeof(ActionAttribute))));
            object akcja = Activator.CreateInstance(typ);
            typ.GetProperty("session").SetValue(akcja, login.CreateSession(false, false));
            var parametry = new ImportSubiektParams(new Context(login)) { Plik = "eksport.epp" };
            typ.GetProperty("params").SetValue(akcja, parametry);

            // Invoke wraps the exception thrown by start in a TargetInvocationException, so the
            // message is read from InnerException.
            var blad = Assert.Throws<TargetInvocationException>(() => typ.GetMethod("start").Invoke(akcja, null));

            Assert.Contains("Brak licencji", blad.InnerException.Message);
        }
    }
}
