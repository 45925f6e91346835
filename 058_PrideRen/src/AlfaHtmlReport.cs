/*
 * Renders an AlfaDataSet as a standalone HTML page in a per-session file and returns that file's
 * path. Write creates the file, writes a fixed head with inline CSS, then a caption table, then
 * one data table. The data table's header row is written only when the first data row is reached,
 * so an empty data set produces just the caption. Each data row alternates between two styles, may
 * start with a status icon cell, and always ends with a cell that can hold a link. Image paths are
 * relative, so they resolve against the folder the page is written to.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using AlfaCore;
using QuanoLix;


namespace PrideRen
{
    /// <summary>
    /// Класс формирует HTML представление набора данных.
    /// </summary>
    public class AlfaHtmlReport
    {
        /// <summary>
        /// Констуктор
        /// </summary>
        public AlfaHtmlReport()
        {
        }

        /// <summary>
        /// Формирование html отчета.
        /// </summary>
        /// <param name="dataSet">Набора данных для формирования html отчета</param>
        /// <returns>
        /// Имя сформированного файла
        /// </returns>
        public string Write(AlfaDataSet dataSet)
        {
            int tipId=AlfaRunTimeEnv.SessionID;
            // The name depends only on the session ID, so each session overwrites its own earlier
            // report. For session 42 this gives "<base directory>Html\BriritorReport_42.html". The
            // Html folder must already exist, or Create throws DirectoryNotFoundException.
            string m_FileName = AppDomain.CurrentDomain.BaseDirectory + "Html\\"+"BriritorReport_" + tipId.ToString()+".html";
            // FileInfo.Create creates the file or truncates an existing one. The writer on the
            // next line is a using declaration, so it is disposed and the file closed when Write
            // exits, including when it throws.
            FileInfo fi = new FileInfo(m_FileName);
            using StreamWriter m_fTemp = new StreamWriter(fi.Create(), Encoding.Unicode);

            // The head and style block are constant and do not depend on the data set.
            m_fTemp.WriteLine(@"<html>");
            m_fTemp.WriteLine(@"<head>");
            m_fTemp.WriteLine(@"<title>briritor Report</title>");
            m_fTemp.WriteLine(@"<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
            // Of the classes defined here, the body markup below refers to caption, row_h,
            // ColumnHeader, Row1 and Row2.
            m_fTemp.WriteLine(@"<style>");

            m_fTemp.WriteLine(@"body {background-color:'#F6F6F6';margin-top:10px;margin-left:10px}");

            m_fTemp.WriteLine(".caption "+
                @"{font-family: 'MS Sans Serif'; font-size: 13px; font-style: normal; line-height: 18px; font-weight: bold; padding: 4px;height: 16px;}");
            m_fTemp.WriteLine(
            @".table_h {background-color: #BDD9FA; background-image:url('images/table_back.gif')}");

            m_fTemp.WriteLine(@".row_h  {background-color: #BDD9FA; background-image:url('images/table_back.gif');padding-top:1px;padding-bottom:1px;line-height:16px}");
            m_fTemp.WriteLine(
                @".ColumnHeader {font-family: 'MS Sans Serif'; font-size: 12px; font-style: normal; font-weight: normal; background-color: #BDD9FA; padding-top: 3px;padding-bottom:3px; height:16px}");

            m_fTemp.WriteLine(
            @".header {font-family: 'MS Sans Serif'; padding: 4px; text-align: left; font-size: 13px; font-style: normal; line-height: 16px; font-weight: normal; vertical-align: middle;	background-color: #BDD9FA;}");

            m_fTemp.WriteLine(
            @".Row1 { font-family: 'MS Sans Serif'; font-size: 12px; color:#000000; padding: 2px; font-style: normal; line-height: 16px; font-weight: normal; background-color: #FFFFFF; text-align: left; padding-left: 3px;vertical-align: top}");

            m_fTemp.WriteLine(
            @".Row2 { font-family: 'MS Sans Serif'; font-size: 12px; color:#000000; padding: 2px; font-style: normal; line-height: 16px; font-weight: normal; background-color: #D8E3EF; text-align: left; padding-left: 3px;vertical-align: top}");

            m_fTemp.WriteLine(
            @"a.link:link {color:#0000FF; text-decoration:none; font-weight:normal}");

            m_fTemp.WriteLine(
            @"a.link:visited {color:#0000FF; text-decoration:none; font-weight:normal}");

            m_fTemp.WriteLine(
            @"a.link:active  {color:#0000FF; text-decoration:none; font-weight:normal}");

            m_fTemp.WriteLine(
            @"a.link:hover   {color:#0000FF; text-decoration:underline; font-weight:normal}");

            m_fTemp.WriteLine(@"</style>");
            m_fTemp.WriteLine(@"</head>");

            // Выводим заголовок
            m_fTemp.WriteLine(@"<table border='0' cellspacing='1' cellpadding='0' width='100%'>");
            // The caption is HTML-encoded, so characters such as < or & in it show as text instead
            // of being parsed as markup.
            m_fTemp.WriteLine(@"<tr><td class='caption'>"+ WebUtility.HtmlEncode(dataSet.Caption) +"</td></tr>");
            m_fTemp.WriteLine(@"</table><br>");

            // Выводим данные
            bool bHeader=false;
            // bRow starts false, so the first data row gets Row2 (#D8E3EF), the second Row1
            // (#FFFFFF), the third Row2 again, and so on.
            bool bRow = false;
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaDataSetRow aRow = dataSet[i];

                // The header is written inside the loop rather than before it, so the table is
                // opened only if at least one row exists. The check at the end closes the table
                // only in that case.
                if (!bHeader)
                {
                    m_fTemp.WriteLine(@"<table cellspacing='0' cellpadding='0' border='0' width='100%'>");

                    m_fTemp.WriteLine(@"<tr class='row_h'>");
                    // The same HasStatusCol flag is checked again for every row. This keeps the
                    // blank header cell matched by a status cell in each row.
                    if (dataSet.HasStatusCol)
                    {
                        m_fTemp.WriteLine(@"<td style='padding-left:1px'><div class='ColumnHeader'>&nbsp;</div></td>");
                    }
                    for (int j = 0; j < dataSet.Columns.Count; j++)
                    {
                        // Column objects go through Convert.ToString and are encoded before being
                        // placed in the header cell.
                        m_fTemp.WriteLine(@"<td><div class='ColumnHeader'>" + WebUtility.HtmlEncode(Convert.ToString(dataSet.Columns[j])) + @"</div></td>");
                    }
                    // Выводим колонку для перехода
                    m_fTemp.WriteLine("<td style='padding-right:1px'><div class='ColumnHeader'><img src='images/show.gif'></div></td>");		
                    m_fTemp.WriteLine(@"</tr>");
                    bHeader = true;
                }

                if (bRow)
                {
                    m_fTemp.WriteLine(@"<tr class='Row1'>");
                }
                else
                {
                    m_fTemp.WriteLine(@"<tr class='Row2'>");
                }
                // The flag is flipped after the row's class has been chosen, which produces the
                // Row2/Row1 alternation.
                bRow = !bRow;

                if (dataSet.HasStatusCol)
                {
                    m_fTemp.WriteLine(@"<td width='20'>");
                    // Info writes a non-breaking space. Status values not listed in the switch
                    // leave the cell empty.
                    switch (aRow.Status)
                    {
                        case AppError.Info:
                            m_fTemp.WriteLine(@"&nbsp;");
                            break;
                        case AppError.Warning:
                            m_fTemp.WriteLine(@"<img src='images/warning.gif' width='16' height='16'>");
                            break;
                        case AppError.Error:
                            m_fTemp.WriteLine(@"<img src='images/error.gif' width='16' height='16'>");
                            break;
                        case AppError.Ok:
                            m_fTemp.WriteLine(@"<img src='images/ok.gif' width='16' height='16'>");
                            break;
                    }
                    m_fTemp.WriteLine(@"</td>");
                }

                // The number of cells comes from each row's own Values count, not from
                // dataSet.Columns. A null value would throw NullReferenceException at ToString.
                for (int j = 0; j < aRow.Values.Count; j++)
                {
                    m_fTemp.WriteLine(@"<td>"+WebUtility.HtmlEncode(aRow.Values[j].ToString())+@"</td>");
                }

                // The trailing cell is written for every row so the row lines up with the header's
                // navigation column. Only navigable rows get the link icon inside it.
                m_fTemp.WriteLine(@"<td width='20'>");
                if (aRow.CanNavigate)
                {
                    // The reference text is HTML-encoded before being placed inside the
                    // single-quoted href, and the link opens in a new window.
                    m_fTemp.WriteLine(@"<a href='" + WebUtility.HtmlEncode(aRow.Reference.ToString()) + @"' target='_blank'>");
                    m_fTemp.WriteLine(@"<img src='images/for_more_info.gif' width='16' height='16' border='0'>");
                    m_fTemp.WriteLine(@"</a>");
                }
                m_fTemp.WriteLine(@"</td>");
            }

            if (bHeader)
            {
                m_fTemp.WriteLine(@"</table>");
            }
            m_fTemp.WriteLine(@"</body>");
            m_fTemp.WriteLine(@"</html>");
            // The buffered output is flushed before the path is returned. The using declaration
            // then closes the file on exit.
            m_fTemp.Flush();
            return m_FileName;
        }

    }
}
