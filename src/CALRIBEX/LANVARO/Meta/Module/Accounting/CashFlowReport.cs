/*
 * Builds a one-year cash flow report for one organisation and returns it as rendered document
 * bytes. The constructor fixes the year window. Render lays out a cover page with a logo, a fixed
 * company block and headlines. It then adds a second page, where RenderOperation writes inflow and
 * outflow tables grouped by journal category, followed by a totals table. The investing and
 * financing steps add nothing to the page.
 */
using System;
using System.Linq;

using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Processing.Document;
using CALRIBEX.LANVARO.Processing.Document.Controls;
using System.IO;

namespace CALRIBEX.LANVARO.Meta.Module.Accounting
{
    public class CashFlowReport
    {
        private DateTime _start;
        private DateTime _end;
        private DateTime _previousStart;
        private DateTime _previousEnd;
        private IDebitor _organisation;

        public CashFlowReport( IDebitor organisation, int year )
        {
            _organisation = organisation;
            _start = new DateTime( year, 1, 1,0,0,0, DateTimeKind.Utc );
            // The end is 1 January of the next year, which the period queries leave out, so a 2023
            // report runs 1 Jan 2023 up to and including 31 Dec 2023.
            _end = new DateTime( year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc );
            // Shifts both bounds back one year, so a 2023 report gets 1 Jan 2022 to 1 Jan 2023.
            _previousStart = _start.AddYears( -1 );
            _previousEnd = _end.AddYears( -1 );
            
        }
        
        /// <summary>
        /// Every section gets a fresh two-column table: a blank label header and the report year,
        /// right-aligned, over alternating row colours.
        /// </summary>
        private Table CreateTable()
        {
            Table table = new Table();
            table.Style.Margin.FromMillimeter( 0, 0, 0, 0 );

            table.Header.AddHeader( string.Empty );
            table.Header.AddHeader( _start.Year.ToString() ).Style.SetHorizontalAlign( HorizontalAlign.Right );
            table.Header.Style.Font.SetStyle( FontStyle.Bold );
            table.RowStyle.SetBackgroundColor( "#F1F2F4" );
            table.AlternatingRowStyle.SetBackgroundColor( "#ffffff" );
            return table;
        }

        private Control CreateHeading( string name )
        {
            TextBlock heading = new TextBlock( name );
            heading.Style.Padding.FromMillimeter( 0.5f );
            heading.Style.Margin.FromMillimeter( 0, 0, 5, 0 );
            heading.Style.Font.SetColor( "#ffffff" );
            heading.Style.SetBackgroundColor( "#000000" );
            return heading;
        }
        
        decimal RenderOperationInflow(Control container)
        {
            decimal tally = default;
            Control heading = CreateHeading( "Inflows" );
            container.Controls.Add( heading );
            // Keeps only payments whose activity belongs to this organisation. ToList loads them,
            // so the flattening into line items and the grouping by category run in memory.
            var groups = Payment.GetPayments( _start, _end ).Where( i => i.Activity.OrganisationalUnit.Organisation == _organisation )
                .ToList()
                .SelectMany( i => i.Payments )
                .GroupBy( i => i.Category );

            Table table = CreateTable();
            container.Controls.Add( table );
            foreach ( var group in groups.OrderBy( i => i.Key.Name ) )
            {
                // Each category row sums its items' received amounts; items of 100 and 250 give a
                // row of 350 and add 350 to the tally.
                var revenue = group.Sum( i => i.ReceivedAmount );
                tally += revenue;
                TableRow row = table.AddRow();
                row.AddCell( group.Key.Name );
                // C0 formats as currency with no decimals in the current culture, so 1234.56 shows
                // rounded, e.g. $1,235 under en-US.
                row.AddCell( $"{revenue:C0}" ).Style.SetHorizontalAlign( HorizontalAlign.Right );
            }

            return tally;
        }
        
        decimal RenderOperationOutflow( Control container )
        {
            decimal tally = default;
            Control heading = CreateHeading( "Outflows" );
            container.Controls.Add( heading );
            // Mirrors the inflow query, using expenses and their expense line items.
            var groups = Expense.GetExpenses( _start, _end ).Where( i => i.Activity.OrganisationalUnit.Organisation == _organisation )
                .ToList()
                .SelectMany( i => i.Expenses )
                .GroupBy( i => i.Category );

            Table table = CreateTable();
            container.Controls.Add( table );
            foreach ( var group in groups.OrderBy( i => i.Key.Name ) )
            {
                // Outflow uses TransferAmount, not the item's Amount.
                var outflow = group.Sum( i => i.TransferAmount );
                tally += outflow;
                TableRow row = table.AddRow();
                row.AddCell( group.Key.Name );
                row.AddCell( $"{outflow:C0}" ).Style.SetHorizontalAlign( HorizontalAlign.Right );
            }

            return tally;
        }

        /// <summary>
        /// Controls appear in the order they are added, so the inflow section comes first, then
        /// outflow, then the totals table.
        /// </summary>
        void RenderOperation(Control container)
        {
            var inflow = RenderOperationInflow(container);
            var outflow = RenderOperationOutflow( container );
            // Net change is inflow minus outflow: 5000 in and 3200 out give 1800, and it goes
            // negative when outflow is larger.
            var change = inflow - outflow;
            Table table = CreateTable();
            container.Controls.Add( table );
            TableRow totalInflow = table.AddRow();
            totalInflow.AddCell( "Total inflow" );
            totalInflow.AddCell( $"{inflow:C0}" ).Style.SetHorizontalAlign( HorizontalAlign.Right );
            TableRow totalOutflow = table.AddRow();
            totalOutflow.AddCell( "Total outflow" );
            totalOutflow.AddCell( $"{outflow:C0}" ).Style.SetHorizontalAlign( HorizontalAlign.Right );
            TableRow netChange = table.AddRow();
            netChange.AddCell( "Net Change" );
            netChange.AddCell( $"{change:C0}" ).Style.SetHorizontalAlign( HorizontalAlign.Right );
        }

        void RenderInvesting(Control container)
        {
        }

        void RenderFinancing(Control container)
        {
        }

        /// <summary>
        /// Builds the whole document in memory and returns the bytes written to the stream.
        /// </summary>
        public Byte[] Render()
        {
            using (var stream = new MemoryStream())
            {
                Document document = new Document( PageSize.A4, PageOrientation.Portrait );

                document.Style.Margin.FromMillimeter( 20 );
                document.Style.Font.SetSize( 10 );

                DocumentPage page = document.AddPage( PageSize.A4, PageOrientation.Portrait );
                // File.ReadAllBytes throws if the resolved logo path does not exist, so the whole
                // render fails.
                ImageControl logo = new ImageControl( File.ReadAllBytes(Application.Current.ResolveLocation("logo\\logo-compact.png")));
                logo.Style.SetWidthFromMillimeter( 25 );
                logo.Style.SetHorizontalAlign( HorizontalAlign.Left );
                
                page.Controls.Add( logo );

                Panel panel = new Panel();
                panel.Style.SetWidthFromMillimeter(200);
                // The company block is placed at a fixed right/top offset on the cover page.
                panel.Style.Position.SetRightTopFromMillimeter( 20, 45.3f );
                panel.Style.SetHorizontalAlign( HorizontalAlign.Right );

                TextBlock companyName = new TextBlock( "PT EXAMPLE TRADING GROUP");
                companyName.Style.Font.SetStyle( FontStyle.Bold );
                panel.Controls.Add( companyName );
                
                panel.Controls.Add( new TextBlock( "TAX ID. 00.000.000.0-000.000" ) );
                panel.Controls.Add( new TextBlock( "Jl. Example Street No.1, Sampleville" ) );
                panel.Controls.Add( new TextBlock( "Example Regency, EXAMPLE PROVINCE 00000" ) );
                panel.Controls.Add( new TextBlock( $"Tel:. +00 000 0000 0000" ) );

                page.Controls.Add( panel );

                TextBlock headline = new TextBlock( $"Cashflow Report {_start.Year}" );
                headline.Style.Margin.FromMillimeter( 0,0, 60, 0 );
                headline.Style.SetHorizontalAlign( HorizontalAlign.Center );
                headline.Style.Font.SetSize( 24 );
                headline.Style.Font.SetColor( "#000000" );
                headline.Style.Font.SetStyle( FontStyle.Bold );
                page.Controls.Add( headline );

                TextBlock headline2 = new TextBlock( $"PT Example Trading Group");
                headline2.Style.Margin.FromMillimeter( 0, 0, 0, 0 );
                headline2.Style.SetHorizontalAlign( HorizontalAlign.Center );
                headline2.Style.Font.SetSize( 24 );
                headline2.Style.Font.SetColor( "#000000" );
                headline2.Style.Font.SetStyle( FontStyle.Bold );
                page.Controls.Add( headline2 );

                // The figures go on a second page, separate from the cover.
                DocumentPage cashflowPage = document.AddPage();
                RenderOperation( cashflowPage );
                RenderInvesting( cashflowPage );
                RenderFinancing( cashflowPage );
                
                document.Render(stream);
                // ToArray copies the whole buffer, whatever the stream position is after
                // rendering.
                return stream.ToArray();
            }
        }

    }
}
