/*
 * Describes an XML catalogue of manufacturers and their products for XmlSerializer. The root holds
 * a version attribute and manufacturer elements, and each manufacturer holds product elements.
 * Each product names its icon file and decoder and has a device_config element that carries only a
 * type attribute. Callers find a product by manufacturer id and product id, and check the version
 * before using the catalogue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Calsatra.Common;

namespace Calsatra.DataModels.DeviceDefinition
{
    [XmlType(TypeName = "device_definitions")]
    public class DeviceDefinitions : IConfiguration
    {
        /// <summary>
        /// IsValid accepts only this value. The constructor's default of 1 matches it, and
        /// XmlSerializer keeps that default when the version attribute is absent.
        /// </summary>
        public const int RequiredVersion = 1;
        public DeviceDefinitions()
        {
            Manufacturers = new List<Manufacturer>();
            Version = 1;
        }

        [XmlAttribute("version")]
        public int Version { get; set; }

        [XmlElement("manufacturer")]
        public List<Manufacturer> Manufacturers { get; set; }

        public Product GetById(int mid, int pid)
        {
            // Matches every manufacturer with the given id, then that manufacturer's products with
            // the given id, and takes the first match in document order. First throws
            // InvalidOperationException when nothing matches, so a missing pair never yields null.
            Product o =
                (from m in Manufacturers where m.Id == mid from p in m.products where p.Id == pid select p).First();
            return o;
        }

        public bool IsValid()
        {
            if (RequiredVersion == Version)
                return true;
            return false;
        }
    }

    [XmlType(TypeName = "manufacturer")]
    public class Manufacturer
    {
        public Manufacturer()
        {
            products = new List<Product>();
        }

        [XmlAttribute("mid")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("product")]
        public List<Product> products { get; set; }
    }

    [XmlType(TypeName = "product")]
    public class Product
    {
        public Product()
        {
        }

        [XmlAttribute("pid")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("icon_file")]
        public string IconFile { get; set; }

        [XmlElement("decoder")]
        public string Decoder { get; set; }

        [XmlElement("device_config")]
        public DeviceConfiguration DeviceConfig { get; set; }
    }

    [XmlType(TypeName = "device_config")]
    public class DeviceConfiguration
    {
        [XmlAttribute("type")]
        public string type { get; set; }
    }
}
