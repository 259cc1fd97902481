/*
 * Turns one Handlebars template file into finished HTML. The constructor reads the template text.
 * PreprocessReport then fills the data object's translation strings from the text provider,
 * compiles the template, registers an ifCond helper and renders the data, replacing the stored
 * template with the result. GetGeneratedHtmlReport hands out that HTML only after a
 * PreprocessReport call has succeeded, so the calls must run in that order. Any failure during
 * preprocessing is logged and reported as false rather than thrown.
 */
using System;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Providers;
using NLog;
using System.Reflection;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using HandlebarsDotNet;
using HandlebarsDotNet.Helpers;
using HandlebarsDotNet.Helpers.Options;

namespace Braroren.Selneren.UI.Reports
{
    public class HtmlReport : IHtmlReport
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly ITextProvider _textProvider;

        private readonly IHandlebars _handlebarsContext;

        /// <summary>
        /// Set only after a successful render; GetGeneratedHtmlReport refuses to return anything
        /// while it is false.
        /// </summary>
        private bool _reportPreprocessed;

        /// <summary>
        /// Holds the raw template text until PreprocessReport succeeds and the rendered HTML
        /// afterwards, so a second PreprocessReport call would compile the already rendered HTML as
        /// a template.
        /// </summary>
        private string ReportTemplate { get; set; }

        public HtmlReport(string reportTemplateFilename, ITextProvider textProvider, IFileWrapper fileWrapper)
        {
            if (string.IsNullOrEmpty(reportTemplateFilename))
            {
                throw new ArgumentNullException(nameof(reportTemplateFilename));
            }

            if (fileWrapper == null)
            {
                throw new ArgumentNullException(nameof(fileWrapper));
            }

            // A separate Handlebars environment per report, so helpers registered here, including
            // ifCond, stay out of the global Handlebars instance.
            _handlebarsContext = Handlebars.Create();

            // With UseCategoryPrefix off, the helper library's helpers are registered under their
            // plain names instead of names carrying their category.
            HandlebarsHelpers.Register(_handlebarsContext, options => options.UseCategoryPrefix = false);

            _textProvider = textProvider;
            // The template is read during construction, so any exception from the read comes out
            // of the constructor, not through PreprocessReport's catch.
            ReportTemplate = fileWrapper.ReadAllText(reportTemplateFilename);
        }

        public bool PreprocessReport(object reportData)
        {
            try
            {
                // Translations are filled before rendering so the template can bind to the
                // translated strings; a reportData without a readable Translations property throws
                // here and ends in the catch below.
                LoadTranslations(reportData);

                var template = _handlebarsContext.Compile(ReportTemplate);
                // ifCond takes three arguments: left value, operator and right value. It renders
                // the block when the comparison holds and the else block otherwise; an operator it
                // does not know renders neither.
                _handlebarsContext.RegisterHelper("ifCond", (writer, options, context, args) =>
                {
                    // Argument problems are written into the output as text instead of throwing,
                    // so they show up in the generated HTML.
                    if (args.Length != 3)
                    {
                        writer.Write("ifCond:Wrong number of arguments");
                        return;
                    }
                    // Handlebars passes an UndefinedBindingResult for a path that does not
                    // resolve; it is matched here by type name.
                    if (args[0] == null || args[0].GetType().Name == "UndefinedBindingResult")
                    {
                        writer.Write("ifCond:args[0] undefined");
                        return;
                    }
                    if (args[1] == null || args[1].GetType().Name == "UndefinedBindingResult")
                    {
                        writer.Write("ifCond:args[1] undefined");
                        return;
                    }
                    if (args[2] == null || args[2].GetType().Name == "UndefinedBindingResult")
                    {
                        writer.Write("ifCond:args[2] undefined");
                        return;
                    }
                    // For strings, > and < compare lengths, not alphabetical order: "abc" > "zz"
                    // holds because 3 > 2. The operators =, ==, != and <> compare the text
                    // exactly.
                    if (args[0].GetType().Name == "String")
                    {
                        string testOne = args[0].ToString();
                        string testTwo = args[2].ToString();
                        switch (args[1].ToString())
                        {
                            case ">":
                                if (testOne.Length > testTwo.Length)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "=":
                            case "==":
                                if (testOne == testTwo)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "<":
                                if (testOne.Length < testTwo.Length)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "!=":
                            case "<>":
                                if (testOne != testTwo)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                        }
                    }
                    else if (args[0] is int || args[0] is long || args[0] is double || args[0] is decimal)
                    {
                        // Numbers of these four types are compared as floats parsed from their
                        // text. Only the left value's type is checked, so the right value must
                        // also parse as a number or float.Parse throws.
                        var testOne = float.Parse(args[0].ToString());
                        var testTwo = float.Parse(args[2].ToString());
                        switch (args[1].ToString())
                        {
                            case ">":
                                if (testOne > testTwo)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "=":
                            case "==":
                                if (Utils.IsDoubleEquals(testOne, testTwo))
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "<":
                                if (testOne < testTwo)
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                            case "!=":
                            case "<>":
                                if (!Utils.IsDoubleEquals(testOne, testTwo))
                                {
                                    options.Template(writer, context);
                                }
                                else
                                {
                                    options.Inverse(writer, context);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Any other left value is treated as a boolean, and the operator and right
                        // value are ignored; a value that is not a bool makes rendering throw,
                        // which PreprocessReport's catch turns into false.
                        if ((bool)args[0])
                        {
                            options.Template(writer, context);
                        }
                        else
                        {
                            options.Inverse(writer, context);
                        }
                    }
                });

                // Rendering happens here, so errors from the template, its helpers or ifCond
                // surface at this call and are caught below.
                ReportTemplate = template(reportData);

                _reportPreprocessed = true;

                return true;
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller learns of them from the false result, and
                // _reportPreprocessed stays false.
                _logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Looks up the public Translations property of reportData by name and sets each public
        /// property of that object to the text provider's string for the property's name, so a
        /// property named Title gets GetText("Title"). Every property must be writable and accept a
        /// string, otherwise SetValue throws.
        /// </summary>
        private void LoadTranslations(object reportData)
        {
            object translations = reportData.GetType().GetProperty("Translations").GetValue(reportData);

            var properties = translations.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                string key = property.Name;
                string value = _textProvider.GetText(key);

                property.SetValue(translations, value);
            }
        }

        public string GetGeneratedHtmlReport()
        {
            // Also false after a failed PreprocessReport, which is why the message points to the
            // logs.
            if (!_reportPreprocessed)
            {
                throw new InvalidOperationException("Method PreprocessReport must be called before getting html data or preprocessing throw exception. Check logs for more details");
            }

            return ReportTemplate;
        }
    }
}
