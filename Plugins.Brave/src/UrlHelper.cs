/*
 * Parses text taken from the address bar into an absolute Uri, returning null whenever that fails.
 */
using System;

internal static class UrlHelper
{
    public static bool IsInternalUrl(string url)
        => url.Contains(Strings.GetString(38947), StringComparison.OrdinalIgnoreCase);

    public static Uri ParseUrl(string text)
    {
        if (text == null)
            return null;

        Uri uri = null;
        try
        {
            if (Uri.TryCreate(text, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
                return uri;

            // Text that is not an absolute URL with a host is retried with a table prefix, but
            // only when it starts with one of three table strings.
            if (text.StartsWith(Strings.GetString(38953))
                || text.StartsWith(Strings.GetString(38955))
                || text.StartsWith(Strings.GetString(38957)))
            {
                if (Uri.TryCreate(string.Concat(Strings.GetString(39127), text), UriKind.Absolute, out uri))
                    return uri;
            }
        }
        catch
        {
            return null;
        }

        return null;
    }
}
