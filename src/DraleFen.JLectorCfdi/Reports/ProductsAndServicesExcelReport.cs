/*
 * Declares an empty report class with no members yet.
 */
using DraleFen.JLectorCfdi.Models;
using OfficeOpenXml;

namespace DraleFen.JLectorCfdi.Reports
{
    public class ProductsAndServicesExcelReport
    {
    }
}
