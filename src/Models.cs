/*
 * Plain data holders with no logic, plus a static cache. inventories ties a product and a unit to
 * a quantity and an expiry date. HomeDataCache keeps chart data in static properties shared across
 * the whole process.
 */
using System;
using System.Collections.Generic;

namespace ZaltaLio
{
    internal class Models
    {
    }

    public class categories
    {
        public int category_id { get; set; }
        public string category_name { get; set; }

    }
    public class suppliers
    {
        public int supplier_id { get; set; }
        public string supplier_name { get; set; }

    }
    public class units
    {
        public int unit_id { get; set; }
        public string unit_name { get; set; }

    }
    public class products
    {
        public int product_id { get; set; }
        public string name { get; set; }

    }
    /// <summary>
    /// Holds whole products and units objects rather than their ids.
    /// </summary>
    public class inventories
    {
        public int inventory_id { get; set; }
        public products product { get; set; }
        public int quantity { get; set; }
        public units unit { get; set; }
        /// <summary>
        /// DateOnly is a value type, so an unset expiry date holds its default value rather than
        /// null.
        /// </summary>
        public DateOnly expiry_date { get; set; }

    }
    public class ComboBoxItemModel
    {
        public string Display { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Anything that shows the item through ToString shows Display, not Value.
        /// </summary>
        public override string ToString() => Display;
    }
    public class MonthlySale
    {
        public int Month { get; set; }
        public decimal TotalSales { get; set; }
    }
    public class ChartDataModel
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Both data properties stay null until assigned. ChartsLoaded starts false, and nothing here
    /// sets it.
    /// </summary>
    public static class HomeDataCache
    {
        public static List<ChartDataModel> TopSalesChartData { get; set; }
        public static decimal[] MonthlySalesData { get; set; }
        public static bool ChartsLoaded { get; set; } = false;
    }

}
