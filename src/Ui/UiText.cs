/*
 * Holds every line the settings window, tray and first-run guide show, each as an English and
 * Danish pair resolved through Pick by a flag fixed at construction. Current reads the Windows UI
 * culture once, so the language never changes while the client runs. Formatted members build
 * sentences from server names and counts. The Explain overloads map address, share-name and
 * connection problems to their sentences, falling back to a general one.
 */
using System.Globalization;

namespace CallaVia.PrintClient.Ui;

/// <summary>
/// A null culture gives false and so English. Only the two-letter code is compared, so both da and
/// da-DK count as Danish.
/// </summary>
public static class UiLanguage
{
    /// <summary>Danish when the Windows language is Danish; English otherwise, which is every other language.</summary>
    public static bool IsDanish(CultureInfo culture) => culture?.TwoLetterISOLanguageName == "da";
}

/// <summary>
/// The words of the settings window, in Danish and English.
/// The order is English, then Danish, and the surface below is the same in both -- only the words change.
/// </summary>
public sealed class UiText
{
    /// <summary>
    /// Set once, when UiText is first used, so a change of Windows display language shows only at
    /// the next start.
    /// </summary>
    public static UiText Current { get; } = new(UiLanguage.IsDanish(CultureInfo.CurrentUICulture));

    /// <summary>
    /// Set only by the constructor, so one UiText never mixes the two languages.
    /// </summary>
    private readonly bool _danish;

    public UiText(bool danish) => _danish = danish;

    /// <summary>
    /// Every call passes English first and Danish second. Swapped arguments would show the wrong
    /// language without any error.
    /// </summary>
    private string Pick(string english, string danish) => _danish ? danish : english;

    // ---- The window and the tray --------------------------------------------------------- //
    public string AppTitle => Pick("CallaVia Print Client", "CallaVia Print Client");
    /// <summary>
    /// The bare state word. The tray line instead uses ConnectedTo and ConnectedToMany, which add
    /// the server or the count.
    /// </summary>
    public string Connected => Pick("Connected", "Forbundet");
    public string Connecting => Pick("Connecting…", "Forbinder…");
    /// <summary>
    /// ConnectionSummary uses this for no connections at all and for any single state other than
    /// Connected, Connecting and Reconnecting.
    /// </summary>
    public string Disconnected => Pick("Not connected", "Ikke forbundet");
    public string Reconnecting => Pick("Connection lost – trying again", "Forbindelsen er tabt – prøver igen");
    public string Settings => Pick("Settings", "Indstillinger");
    public string PrintersTab => Pick("Printers", "Printere");
    public string LogTab => Pick("Log", "Log");
    public string NotShared => Pick("Not shared", "Ikke delt");
    /// <summary>
    /// PrinterSummary appends this when a shared, non-hotfolder printer has no label size set.
    /// </summary>
    public string OwnSize => Pick("Each PDF in its own size", "Hver PDF i sin egen størrelse");
    public string HotfolderDescription => Pick("Saves the PDFs in a folder instead of printing them", "Gemmer PDF'erne i en mappe i stedet for at printe dem");
    public string ShareWithCallaVia => Pick("Share with CallaVia", "Del med CallaVia");
    public string NameInCallaVia => Pick("Name in CallaVia", "Navn i CallaVia");
    public string NameInCallaViaHelp => Pick("The printer name CallaVia sends labels to.", "Det printernavn, CallaVia sender labels til.");
    public string LabelsInPrinter => Pick("Labels in the printer", "Labels i printeren");
    public string LabelsHelp => Pick("Leave empty to print each PDF in its own size. Change it when you change labels.",
        "Lad felterne stå tomme for at printe hver PDF i sin egen størrelse. Ret dem, når I skifter labels.");
    public string CommonSizes => Pick("Common sizes", "Typiske størrelser");
    public string NoSize => Pick("No size – each PDF in its own", "Ingen størrelse – hver PDF i sin egen");
    public string Folder => Pick("Folder", "Mappe");
    public string OpenFolder => Pick("Open folder", "Åbn mappe");
    public string TestPrint => Pick("Test print", "Testprint");
    public string Save => Pick("Save", "Gem");
    public string Unsaved => Pick("Not saved yet", "Ikke gemt endnu");
    public string NameMissing => Pick("Give the printer a name, so CallaVia can send labels to it.",
        "Giv printeren et navn, så CallaVia kan sende labels til den.");
    public string NameInUse => Pick("Another printer is already shared under this name.",
        "En anden printer er allerede delt med det navn.");
    /// <summary>
    /// The 10–1000 range matches MinimumMm and MaximumMm in MediaSetting, so the two have to change
    /// together.
    /// </summary>
    public string LabelSizeInvalid => Pick("Enter the width and height in millimetres (10–1000), or leave both empty.",
        "Skriv bredde og højde i millimeter (10–1000), eller lad begge stå tomme.");
    public string ServerAddressLabel => Pick("CallaVia address", "CallaVia-adresse");
    /// <summary>
    /// The plural of ServerAddressLabel, for when more than one address is listed.
    /// </summary>
    public string ServerAddressesLabel => Pick("CallaVia addresses", "CallaVia-adresser");
    public string ServerAddressesHelp => Pick("The client prints for every CallaVia listed here. Add one more if this PC prints for more than one.",
        "Klienten printer for alle de CallaVia-adresser, der står her. Tilføj en mere, hvis pc'en printer for flere.");
    public string AddServer => Pick("Add", "Tilføj");
    public string RemoveServer => Pick("Remove", "Fjern");
    public string ServerAlreadyAdded => Pick("This address is already added.", "Den adresse er allerede tilføjet.");
    public string NoServers => Pick("No CallaVia address yet. Add the one you log in to CallaVia with.",
        "Ingen CallaVia-adresse endnu. Tilføj den, I logger ind på CallaVia med.");
    public string ShareNeedsServer => Pick("Add a CallaVia address under Settings to share the printer.",
        "Tilføj en CallaVia-adresse under Indstillinger for at dele printeren.");
    /// <summary>
    /// Reads the same as Disconnected in English but uses a different Danish word. This one is
    /// about the printer and this PC; Disconnected is about the link to the server.
    /// </summary>
    public string PrinterNotConnected => Pick("Not connected", "Ikke tilsluttet");
    public string PrinterNotConnectedHelp => Pick("The printer is not connected to this PC. Its setup is kept until it is back.",
        "Printeren er ikke tilsluttet denne pc. Dens opsætning bliver gemt, til den er tilbage.");
    public string NotConnected => Pick("Not connected to this PC", "Ikke tilsluttet denne pc");
    public string SavedAsPdf => Pick("Saved as PDF in the folder", "Gemmes som PDF i mappen");
    public string HiddenFromCallaVia => Pick("Hidden from CallaVia", "Skjult for CallaVia");
    public string RefreshPrinters => Pick("Look for new printers", "Søg efter nye printere");
    public string ServerAddressHelp => Pick("The address you log in to CallaVia with, e.g. lager.example",
        "Den adresse, I logger ind på CallaVia med, fx lager.example");
    public string StartAtLogon => Pick("Start when I log on to Windows", "Start, når jeg logger på Windows");
    public string AddressEmpty => Pick("Enter your CallaVia address.", "Skriv jeres CallaVia-adresse.");
    public string AddressInvalid => Pick("That is not a web address. Use the one you log in to CallaVia with.",
        "Det er ikke en webadresse. Brug den, I logger ind på CallaVia med.");
    public string ServerNotFound => Pick("The server could not be found. Check the address and the internet connection.",
        "Serveren kunne ikke findes. Tjek adressen og internetforbindelsen.");
    public string ServerRefused => Pick("The server did not answer. Try again in a moment.", "Serveren svarede ikke. Prøv igen om lidt.");
    public string TimedOut => Pick("The server took too long to answer. Check the internet connection.", "Serveren var for længe om at svare. Tjek internetforbindelsen.");
    public string NotACallaViaServer => Pick("The address answers, but it is not CallaVia. Check the address.",
        "Adressen svarer, men det er ikke CallaVia. Tjek adressen.");
    public string CertificateProblem => Pick("The connection is not secure (certificate). Contact CallaVia support.",
        "Forbindelsen er ikke sikker (certifikat). Kontakt CallaVia support.");
    public string CopyForSupport => Pick("Copy for support", "Kopiér til support");
    public string CopiedForSupport => Pick("Copied – paste it into your message to support.", "Kopieret – sæt det ind i jeres besked til support.");
    public string TrayOpen => Pick("Open", "Åbn");
    public string TrayExit => Pick("Exit – printing stops", "Afslut – printning stopper");
    public string StillRunning => Pick("The print client keeps printing in the background.", "Printklienten printer videre i baggrunden.");
    public string ExitConfirm => Pick("Labels are not printed while the print client is closed. Exit anyway?",
        "Der bliver ikke printet labels, mens printklienten er lukket. Afslut alligevel?");

    // ---- The first run ------------------------------------------------------------------- //
    public string GuideTitle => Pick("Set up CallaVia Print Client", "Opsæt CallaVia Print Client");
    /// <summary>
    /// The step numbers are part of the strings, so reordering the guide means renumbering them in
    /// both languages.
    /// </summary>
    public string GuideStepServer => Pick("1. Connect to CallaVia", "1. Forbind til CallaVia");
    public string GuideStepPrinters => Pick("2. Choose printers", "2. Vælg printere");
    public string GuideStepFinish => Pick("3. Finish", "3. Afslut");
    public string GuidePrintersHelp => Pick("Tick the printers CallaVia may print on, and give each the name it has in CallaVia.",
        "Sæt flueben ved de printere, CallaVia må printe på, og giv hver det navn, den har i CallaVia.");
    public string GuideNoPrinterShared => Pick("No printer is shared, so CallaVia has nowhere to print yet. You can share one later.",
        "Ingen printer er delt, så CallaVia har ingen steder at printe endnu. I kan dele en senere.");
    public string GuideFinishHelp => Pick("The print client must be running for labels to print.",
        "Printklienten skal køre, for at labels kan printes.");
    public string Checking => Pick("Checking the address…", "Tjekker adressen…");
    public string Next => Pick("Next", "Næste");
    public string Back => Pick("Back", "Tilbage");
    public string Finish => Pick("Finish", "Færdig");
    public string SkipGuide => Pick("Skip", "Spring over");
    public string TestPrinting => Pick("Printing the test label…", "Printer testlabel…");
    public string TestPrinted => Pick("Test label printed – check the printer.", "Testlabel printet – tjek printeren.");
    public string TestSaved => Pick("Test label saved in the folder.", "Testlabel gemt i mappen.");
    public string TestFailed => Pick("The test print failed – see the log.", "Testprintet fejlede – se loggen.");
    public string LogHelp => Pick("Newest first. Errors are shown in red.", "Nyeste øverst. Fejl står med rødt.");
    public string WindowsHeading => Pick("Windows", "Windows");
    public string NotInstalled => Pick("not installed", "ikke installeret");
    public string NotInstalledHelp => Pick("Not installed – this copy runs straight from its folder and does not update itself.",
        "Ikke installeret – denne kopi kører direkte fra sin mappe og opdaterer sig ikke selv.");

    /// <summary>
    /// Used when only one server is configured. Curly quotes wrap the name in both languages.
    /// </summary>
    public string SharedAs(string shareName) => Pick($"Shared as “{shareName}”", $"Delt som “{shareName}”");
    /// <summary>
    /// Lists every pair in the order given, joined by commas. For example, ("Zebra", "a") and
    /// ("Label", "b") give Shared as “Zebra” (a), “Label” (b).
    /// </summary>
    public string SharedAsOn(IEnumerable<(string ShareName, string Server)> names)
    {
        var joined = string.Join(", ", names.Select(n => $"“{n.ShareName}” ({n.Server})"));
        return Pick($"Shared as {joined}", $"Delt som {joined}");
    }
    /// <summary>
    /// Not passed through Pick, since the word reads the same in both languages.
    /// </summary>
    public string Version(string version) => $"Version {version}";

    public string ShareWith(string server) => Pick("Share with " + server, "Del med " + server);
    public string SharedWith(string server) => Pick("Shared with " + server, "Delt med " + server);
    /// <summary>
    /// The first line of a connected printer's entry: on how many addresses it is shared, or not at
    /// all.
    /// </summary>
    public string CountShared(int count) => count == 0 ? NotShared
        : Pick("Shared with " + count + (count == 1 ? " address" : " addresses"), "Delt med " + count + (count == 1 ? " adresse" : " adresser"));
    /// <summary>
    /// The count is concatenated as is, so 3 gives "Connected to 3 CallaVia addresses".
    /// ConnectionSummary calls this only with two or more connections.
    /// </summary>
    public string ConnectedToMany(int count) => Pick("Connected to " + count + " CallaVia addresses", "Forbundet til " + count + " CallaVia-adresser");
    /// <summary>
    /// For example, (1, 3) gives "1 of 3 connected" in English and "1 af 3 forbundet" in Danish.
    /// </summary>
    public string PartlyConnected(int connected, int count) => Pick(connected + " of " + count + " connected", connected + " af " + count + " forbundet");
    /// <summary>
    /// The server text is inserted unchanged into both the question and the warning.
    /// </summary>
    public string RemoveServerConfirm(string server) => Pick(
        "Remove " + server + "? Printers shared with it stop receiving labels from it.",
        "Fjern " + server + "? Printere, der er delt med den, får ikke længere labels derfra.");
    /// <summary>
    /// The time arrives already formatted by the caller and is inserted as is.
    /// </summary>
    public string SavedAt(string time) => Pick("Saved " + time, "Gemt " + time);
    public string ConnectedTo(string server) => Pick("Connected to " + server, "Forbundet til " + server);
    /// <summary>
    /// The only sentence that passes technical detail straight to the user. Explain reaches it for
    /// any failure it does not list.
    /// </summary>
    public string ConnectionFailedOther(string detail) => Pick("Could not connect: " + detail, "Kunne ikke forbinde: " + detail);

    // ---- Problems, in words ---------------------------------------------------------------- //
    public string Explain(AddressProblem problem)
    {
        // Only Empty has its own sentence; any other address problem gets AddressInvalid.
        return problem switch
        {
            AddressProblem.Empty => AddressEmpty,
            _ => AddressInvalid,
        };
    }

    public string Explain(ShareNameProblem problem)
    {
        // None, and any value not listed, gives an empty string, so no message is shown when the
        // name is fine.
        return problem switch
        {
            ShareNameProblem.Missing => NameMissing,
            ShareNameProblem.InUse => NameInUse,
            _ => string.Empty,
        };
    }

    public string Explain(ConnectionFailure failure, string detail)
    {
        // detail is used only in the fallback. The known failures get fixed sentences that leave
        // it out.
        return failure switch
        {
            ConnectionFailure.ServerNotFound => ServerNotFound,
            ConnectionFailure.ServerRefused => ServerRefused,
            ConnectionFailure.TimedOut => TimedOut,
            ConnectionFailure.NotACallaViaServer => NotACallaViaServer,
            ConnectionFailure.CertificateProblem => CertificateProblem,
            _ => ConnectionFailedOther(detail),
        };
    }
}
