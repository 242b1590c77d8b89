/*
 * Builds an Aspose PDF that summarizes a submitted form. Handle passes the request's metadata to
 * GenerateInternetFormPdf, along with the current page from the injected page context and the
 * injected principal. The PDF has one A4 page with a footer naming the submitter, then a
 * two-column table with one row per page field. Each row holds the field's label and the value
 * looked up in the metadata by field name. Grid fields are laid out as separate bordered tables
 * built from JSON rows.
 */
using System;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Business.Contexts.Pages;
using WelroMex.New_Business.Metadata.Values;
using PriraTor.WebApps.Core.Metadata;
using MediatR;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using PriraTor.WebApps.Core.Metadata.Grid;
using WelroMex.Controllers.Upload;
using TextState = Aspose.Pdf.Text.TextState;


namespace WelroMex.New_Business.Commands.Metadata
{
    public class GeneratePdfCommandHandler : IRequestHandler<GeneratePdfCommand, IGeneratePdfResponse>
    {
        private ILogger _logger;
        private IAppPageContext _context;
        private IPrincipal _user;


        public GeneratePdfCommandHandler(
            ILogger logger,
            IAppPageContext context,
            IPrincipal user
        ) {
            _logger = logger;
            _context = context;
            _user = user;
        }

        public Task<IGeneratePdfResponse> Handle(GeneratePdfCommand message,
            System.Threading.CancellationToken cancellationToken) {
            // The document is built synchronously, and Task.FromResult only wraps the finished
            // result.
            return Task.FromResult((IGeneratePdfResponse)new GeneratePdfResponse(GetPdfFromMetadata(message.Metadata)));

        }

        Aspose.Pdf.Document GetPdfFromMetadata(IMetadataCollection metadata) {
            // The cast requires the context's current page to be an IDFAPage; any other page type
            // throws InvalidCastException here.
            return GenerateInternetFormPdf((IDFAPage) _context.Page,metadata,_user);
        }


        public Aspose.Pdf.Document GenerateInternetFormPdf(IDFAPage page, IMetadataCollection metadata, IPrincipal user)
        {
            // Initialize new Document instance
            Aspose.Pdf.Document pdfDocument = new DocumentFactory().CreateDocument();
            // Embedded = true makes SetLicense look the license name up as an embedded resource
            // rather than as a file path.
            new Aspose.Pdf.License { Embedded = true }.SetLicense("Aspose.Total.lic");

            // Initialize new Page instance
            pdfDocument.PageInfo.Width = (float)PageSize.A4.Width;
            pdfDocument.PageInfo.Height = PageSize.A4.Height;
            Page pdfPage = pdfDocument.Pages.Add();

            //Add the title
            pdfPage.Paragraphs.Add(new TextFragment()
            {

                TextState =
                {
                    FontSize = 18,
                    Underline = true,
                    Font = FontRepository.FindFont("Helvetica"),
                    FontStyle = FontStyles.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center
                }

            });



            // create Header and Footer objects
            Aspose.Pdf.HeaderFooter footer = new Aspose.Pdf.HeaderFooter();
            // Assigning the footer to this page puts the submitter line at its bottom.
            pdfPage.Footer = footer;
            footer.Margin = new MarginInfo { Top = 25, Left = 10, Right = 10 };
            // The name is included only when the identity is authenticated; anonymous submissions
            // get the generic line.
            footer.Paragraphs.Add(new TextFragment()
            {
                Text = user.Identity.IsAuthenticated
                        ? "Submitted by " + _user.Identity.Name + " using PriraTor WebApps"
                        : "Submitted by PriraTor WebApps",
                TextState =
                {
                    Font = FontRepository.FindFont("Helvetica"),
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            });


            var dataTable = new Aspose.Pdf.Table
            {
                DefaultCellPadding = new MarginInfo {Bottom = 5, Top = 5, Right = 5, Left = 5},
                DefaultCellTextState = new TextState {Font = FontRepository.FindFont("Arial")},

            };

            // This one margin object replaces the padding set in the initializer and also becomes
            // the table's outer margin, so both are 5 on every side.
            var margin = new MarginInfo {Top = 5, Bottom = 5, Left = 5, Right = 5};
            dataTable.DefaultCellPadding = margin;
            dataTable.Margin = margin;

            // Usable width is the page width minus the left and right page margins. Example: width
            // 595 with margins of 90 each gives 415, so ColumnWidths becomes "103 311", that is
            // 25% and 75% truncated to whole numbers.
            var tableWidth = pdfPage.PageInfo.Width - pdfPage.PageInfo.Margin.Left - pdfPage.PageInfo.Margin.Right;
            dataTable.ColumnWidths = $"{(int) (tableWidth*0.25)} {(int) (tableWidth*0.75)}";
            pdfPage.Paragraphs.Add(dataTable);

            // The first row is added empty with a centered, underlined text style; the field rows
            // follow it.
            dataTable.Rows.Add().DefaultCellTextState = new TextState
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Underline = true
            };


            



            // One row per page field, in the page's field order, whether or not the field has a
            // submitted value.
            foreach (var field in page.Fields)
            {
                var dataRow = dataTable.Rows.Add();
                

                //Get the value from the submitted metadata
               var metaItem = metadata.Values.FirstOrDefault(v => v.Id == field.FieldName);


                string value;
                if (metaItem != null)
                {
                    // Single items print as they are, and multiple items are joined with ';', so
                    // "Red" and "Blue" become "Red;Blue". Grid items, unknown item types and
                    // fields with no submitted item all print as an empty value.
                    switch (metaItem)
                    {
                            case SingleMetadataItem single:
                                value = single.Value;
                                break;

                            case MultipleMetadataItem multiple:
                                value = String.Join(";", multiple.Values);
                                break;

                            case GridMetadataItem grid:
                                value = string.Empty;
                            break;

                        default:
                            value = string.Empty;
                            break;
                    }

                   
                } else
                {
                    value = string.Empty;
                }


                var cell = dataRow.Cells.Add();
                // The left cell holds the display name followed by a colon, centered and
                // bottom-aligned.
                cell.Paragraphs.Add(new TextFragment(field.DisplayName + ":")
                {
                    TextState = {HorizontalAlignment = HorizontalAlignment.Center},
                    Margin = new MarginInfo {Bottom = 5},
                    VerticalAlignment = VerticalAlignment.Bottom
                });

                //Get the correct value
                var valueFragment = new TextFragment(value??string.Empty)
                {
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                // The value sits in a one-cell nested table so it gets its own thin border. Its
                // width is 70% of the usable width; for example, 415 gives 290.
                var valueCell = dataRow.Cells.Add();
                var otherTable = new Aspose.Pdf.Table
                {
                    ColumnWidths = $"{(int) (tableWidth*0.7f)}"
                };

                var tableRow = otherTable.Rows.Add();
                var tableCell = tableRow.Cells.Add();
                tableCell.Paragraphs.Add(valueFragment);
                tableCell.Margin = new MarginInfo { Bottom = 5, Top = 5, Right = 5, Left = 5 };
                
                otherTable.Margin = new MarginInfo { Bottom = 5, Top = 5, Right = 5, Left = 5 };
                // The second argument is the border width, so the value box gets a hairline
                // outline on all sides.
                otherTable.Border = new BorderInfo(BorderSide.All, (float) 0.1);

                valueCell.Paragraphs.Add(otherTable);
            }

            foreach (var grid in page.Fields.Where(f => false).OfType<GridField>())
            {
                var gridTable = new Aspose.Pdf.Table() {Alignment = HorizontalAlignment.Center};
                gridTable.DefaultCellTextState = new TextState {Font = FontRepository.FindFont("Arial")};
                gridTable.DefaultCellPadding = new MarginInfo {Bottom = 5, Top = 5, Right = 5, Left = 5};
                gridTable.ColumnAdjustment = ColumnAdjustment.AutoFitToWindow;
                gridTable.Border = new BorderInfo(BorderSide.All);
                gridTable.DefaultCellBorder = new BorderInfo(BorderSide.All);
                gridTable.Margin=new MarginInfo{Top = 10};

                var headerRow = gridTable.Rows.Add();
                
                //Add the header (spanning all columns)
                var dataHeader = headerRow.Cells.Add();
                // The title cell spans every column (three columns give ColSpan 3), so it sits
                // across the whole grid.
                dataHeader.ColSpan = grid.Columns.Count;
                dataHeader.Paragraphs.Add(new TextFragment(grid.DisplayName)
                {
                    TextState = {HorizontalAlignment = HorizontalAlignment.Center}
                });
                dataHeader.Alignment = HorizontalAlignment.Center;


                //Add the column headings

                var columnHeadings = gridTable.Rows.Add();

                foreach (var column in grid.Columns)
                {
                    var headingCell = columnHeadings.Cells.Add();
                    headingCell.Alignment = HorizontalAlignment.Center;
                    headingCell.Paragraphs.Add(new TextFragment(column.DisplayName));
                }


                JArray data= new JArray();

                // Only JObject entries become rows. Each row has one cell per column, in column
                // order, and a cell stays empty when the row lacks that column's property.
                foreach (var row in data.OfType<JObject>())
                {
                    var dataRow = gridTable.Rows.Add();
                    foreach (var col in grid.Columns)
                    {

                        var dataCell = dataRow.Cells.Add();
                        
                        // A property is matched to a column by the column's FieldName.
                        var prop = row.Properties().FirstOrDefault(p => p.Name == col.FieldName);
                        if (prop != null)
                        {
                            BaseParagraph content;
                            if (prop.Value is JArray dataArray)
                            {
                                //Turn into string for now
                                StringBuilder sb = new StringBuilder();
                                foreach (var jToken in dataArray)
                                {
                                    // Arrays print one token per line. With more than one token,
                                    // each line ends in ';', so [1,2] gives "1;" and "2;"; a
                                    // single-token array prints without it.
                                    if (dataArray.Count > 1)
                                    {
                                        sb.AppendLine(jToken + ";");
                                    }
                                    else
                                    {
                                        sb.AppendLine(jToken.ToString());

                                    }
                                    
                                }
                                content=new TextFragment(sb.ToString());
                            }
                            else
                            {
                                // Objects and scalars go through JToken.ToString, so a nested
                                // object prints as JSON text.
                                content = new TextFragment(prop.Value.ToString());
                            }

                            dataCell.Paragraphs.Add(content);
                            
                        }
                    }
                }
                // Each grid table is appended to the page after the main field table.
                pdfPage.Paragraphs.Add(gridTable);
            }

            return pdfDocument;


        }
    }
}
