/*
 * Fills {{key}} placeholders in a template with values from a NotificationTemplateDictionary.
 * CreateParser wraps an INotificationTemplate. Each Render call opens the template stream afresh,
 * reads it line by line, replaces the placeholders and returns the whole text, so one parser can
 * render many times.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WelroMex.Notifications
{
    public class NotificationTemplateParser
    {
        private readonly INotificationTemplate _template;

        private NotificationTemplateParser(INotificationTemplate template)
        {
            _template = template;
        }

        public static NotificationTemplateParser CreateParser(INotificationTemplate template)
        {
            return new NotificationTemplateParser(template);
        }

        public string Render(NotificationTemplateDictionary dictionary)
        {
            var buffer = new StringBuilder();
            
            using (var source = _template.GetStream())
            using (var writer = new StringWriter(buffer))
            using (var reader = new StreamReader(source))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // The lazy .*? stops at the first closing braces, so "{{a}} and {{b}}" gives
                    // two matches, not one. A placeholder cannot span lines, because input arrives
                    // one line at a time. WriteLine ends every output line with
                    // Environment.NewLine, including the last one.
                    writer.WriteLine(Regex.Replace(line, "({{.*?}})", match =>
                    {
                        // Strips the two braces on each side: "{{pageName}}" has length 12, and
                        // Substring(2, 8) gives "pageName". Inner spaces are kept, so "{{ pageName
                        // }}" looks up " pageName ".
                        var key = match.Value.Substring(2, match.Value.Length - 4);
                        if (!dictionary.TryGetValue(key, out var f))
                        {
                            // Keys missing from the dictionary stay in the output unchanged.
                            return match.Value;
                        }

                        // The function is called at each occurrence, so its value is read at
                        // render time.
                        return f();
                    }));
                }

                return buffer.ToString();
            }
        }
    }
}
