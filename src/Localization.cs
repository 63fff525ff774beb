/*
 * Holds each launcher text in every supported language and looks it up by key. The static Cur
 * picks the language for the whole process, so one assignment switches every later Translate call.
 */
using System.Collections.Generic;

// The launcher's texts; Cur indexes Codes, Names and each entry's translations.
internal static class Localization
{
    /// <summary>
    /// Codes, Names and every array in Texts are parallel: index 0 is English and 1 is Spanish. A
    /// new language must be appended at the same position in each of them, or Translate throws for
    /// an entry left too short.
    /// </summary>
    public static readonly string[] Codes = { "en", "es" };
    public static readonly string[] Names = { "English", "Español" };
    /// <summary>
    /// Starts at 0, English; nothing here checks it against Codes.Length before it is used as an
    /// index.
    /// </summary>
    public static int Cur;

    /// <summary>
    /// Keys are matched case-sensitively, since the dictionary uses the default string comparer.
    /// </summary>
    static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
    {
        { "news", new[] { "NEWS", "NOTICIAS" } },
        { "auth", new[] { "ACCOUNT LOGIN", "INICIO DE SESIÓN" } },
        { "user", new[] { "Username", "Usuario" } },
        { "pass", new[] { "Password", "Contraseña" } },
        { "remember", new[] { "Remember username", "Recordar usuario" } },
        { "login", new[] { "LOGIN", "ENTRAR" } },
        { "play", new[] { "PLAY", "JUGAR" } },
        { "website", new[] { "Website", "Sitio web" } },
        { "register", new[] { "Register", "Registrarse" } },
        { "settings", new[] { "Settings", "Ajustes" } },
        { "repair", new[] { "Repair files", "Reparar archivos" } },
        { "changeacc", new[] { "Change account", "Cambiar cuenta" } },
        { "srv", new[] { "Server:", "Servidor:" } },
        { "welcome", new[] { "Welcome,", "Bienvenido," } },
        { "ready", new[] { "Ready.", "Listo." } },
        { "newsdef", new[] { "No news available right now.", "No hay noticias por ahora." } },
        { "enterboth", new[] { "Enter both username and password.", "Introduce usuario y contraseña." } },
        { "authing", new[] { "Logging in...", "Iniciando sesión..." } },
        { "connerr", new[] { "Cannot connect to the login server.", "No se puede conectar con el servidor de acceso." } },
        { "badlogin", new[] { "Wrong username or password.", "Usuario o contraseña incorrectos." } },
        { "authok", new[] { "Logged in.", "Sesión iniciada." } },
        { "repairing", new[] { "Repairing game files...", "Reparando archivos del juego..." } },
        { "checkupd", new[] { "Checking for updates...", "Buscando actualizaciones..." } },
        { "latest", new[] { "The game is up to date.", "El juego está actualizado." } },
        { "repdone", new[] { "Repair complete.", "Reparación completada." } },
        { "downloading", new[] { "Downloading", "Descargando" } },
        { "updone", new[] { "Update complete.", "Actualización completada." } },
        { "updskip", new[] { "Update server unreachable; update skipped.", "Servidor de actualizaciones inaccesible; actualización omitida." } },
        { "loginfirst", new[] { "Log in first.", "Inicia sesión primero." } },
        { "noexe", new[] { "Game client not found. Set its path in Settings.", "No se encontró el cliente del juego. Indica su ruta en Ajustes." } },
    };

    public static string Translate(string key)
    {
        string[] texts;
        // A key with no entry comes back unchanged, so Translate("missing") gives "missing"; the
        // tests rely on this to spot untranslated keys.
        return Texts.TryGetValue(key, out texts) ? texts[Cur] : key;
    }
}
