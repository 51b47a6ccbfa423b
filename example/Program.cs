// Przykład: część hosta enova365 i nic więcej. Loguje się do bazy, pokazuje log w konsoli (okno logu enova),
// tworzy klasy, które dodatek rejestruje atrybutem Worker, wypełnia ich właściwości [Context] tak jak host,
// pokazuje wartości strony konfiguracji i uruchamia akcję menu, wypisując jej komunikat albo błąd.
// Użycie: dotnet run --project example -- example/przyklad.epp
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using MigratorSubToEnova.Import.Extender;
using Soneta.Business;
using Soneta.Business.UI;

var login = new Login();
var session = login.CreateSession(false, false);
Trace.Listeners.Add(new ConsoleTraceListener());

foreach (var worker in typeof(ImportParam).Assembly.GetCustomAttributes<WorkerAttribute>())
{
    Type typ = worker.WorkerType;
    object obiekt = Activator.CreateInstance(typ);
    foreach (var wlasciwosc in typ.GetProperties().Where(p => p.IsDefined(typeof(ContextAttribute))))
    {
        if (wlasciwosc.PropertyType == typeof(Session))
        {
            wlasciwosc.SetValue(obiekt, session);
            continue;
        }
        object parametry = Activator.CreateInstance(wlasciwosc.PropertyType, new Context(login));
        wlasciwosc.PropertyType.GetProperty("Plik")?.SetValue(parametry, args[0]);
        wlasciwosc.SetValue(obiekt, parametry);
    }

    MethodInfo akcja = typ.GetMethods().FirstOrDefault(m => m.IsDefined(typeof(ActionAttribute)));
    if (akcja == null)
    {
        Console.WriteLine($"Konfiguracja ({typ.Name}):");
        foreach (var wlasciwosc in typ.GetProperties().Where(p => p.PropertyType != typeof(Session)))
        {
            object wartosc = wlasciwosc.GetValue(obiekt);
            if (wartosc is IEnumerable lista && wartosc is not string)
                wartosc = string.Join(", ", lista.Cast<object>());
            Console.WriteLine($"  {wlasciwosc.Name} = {wartosc}");
        }
        continue;
    }

    Console.WriteLine($"Akcja {akcja.GetCustomAttribute<ActionAttribute>().Name}:");
    try
    {
        var komunikat = (MessageBoxInformation)akcja.Invoke(obiekt, null);
        Console.WriteLine($"  {komunikat.Caption} {komunikat.Text}");
    }
    catch (TargetInvocationException ex)
    {
        Console.WriteLine($"  Błąd: {ex.InnerException.Message}");
    }
}
