/*
 * Builds a table of locality codes and names for one state code, from values written into the
 * code. The one method creates a new DataTable with two string columns, Codigo and Nombre, and
 * puts a blank row first. It then runs one of thirty-two fixed branches, chosen by exact match on
 * the state code, and adds that branch's rows in ascending code order. Nothing is kept between
 * calls and no page state is read, so calls can come in any order. A null or unmatched state code
 * returns only the blank row.
 */
using System.Data;
using System.Web.UI;

namespace DrasaLor.clsSelvenix
{
    public partial class clsCatalogos : Page
    {
        /// <summary>
        /// Takes a three-letter state code and always returns a new, non-null table. Estado is
        /// compared with the string == operator, which is ordinal and case-sensitive. So "agu", or
        /// "AGU" with a trailing space, matches no branch. The method reads no field of the class,
        /// so the result depends on Estado alone.
        /// </summary>
        public DataTable SeleccionarLocalidades(string Estado)
        {
            // A new table is built on every call. A caller may add, remove or edit rows without
            // changing what the next call returns. The cost is rebuilding up to 67 rows per call:
            // the largest branch, VER, adds 66 rows after the blank one.
            DataTable Localidades = new DataTable();
            // Column order matters, because each Rows.Add below passes its values by position: the
            // first value lands in Codigo and the second in Nombre. Codigo holds two-digit,
            // zero-padded strings such as "01". Sorting them as text therefore gives the same
            // order as sorting by number ("09" before "10").
            Localidades.Columns.Add("Codigo", typeof(string));
            // Nombre holds the display text. No primary key or unique constraint is set on either
            // column. The table therefore accepts repeated names without error, which the DIF
            // branch depends on.
            Localidades.Columns.Add("Nombre", typeof(string));
            // The blank row is always added first, at index 0, whatever Estado is. A matched state
            // with n localities returns n + 1 rows; AGU gives 9 + 1 = 10. Because of this row, in
            // a branch without gaps each code's number equals its row index (AGU code 05 is at
            // index 5). Code that counts or indexes rows must allow for the blank row.
            Localidades.Rows.Add("", "");
            // The branches form a single else-if chain, so at most one runs per call. A null
            // Estado compares unequal to every literal without throwing. It falls through to the
            // return with only the blank row, as does any code that is not listed.
            if (Estado == "AGU")
            {

                // Nine rows, codes 01 to 09 with no gap. In every branch, rows go in ascending
                // code order, not by name. A caller sees that order unless it sorts the table.
                Localidades.Rows.Add("01", "Aguascalientes");
                Localidades.Rows.Add("02", "Calvillo");
                Localidades.Rows.Add("03", "San Francisco de los Romo");
                Localidades.Rows.Add("04", "Jesús María");
                Localidades.Rows.Add("05", "Pabellón de Arteaga");
                Localidades.Rows.Add("06", "Rincón de Romos");
                Localidades.Rows.Add("07", "Asientos");
                Localidades.Rows.Add("08", "Tepezalá");
                Localidades.Rows.Add("09", "Cosío");

            }
            else if (Estado == "BCN")
            {
                // Seven rows, codes 01 to 07. Codes are unique only within one state, because
                // every branch starts again at 01. Code 01 is Ensenada here but Aguascalientes
                // under AGU, so a locality code needs its state code beside it to identify one
                // row.
                Localidades.Rows.Add("01", "Ensenada");
                Localidades.Rows.Add("02", "Mexicali");
                Localidades.Rows.Add("03", "Tecate");
                Localidades.Rows.Add("04", "Tijuana");
                Localidades.Rows.Add("05", "Playas de Rosarito");
                Localidades.Rows.Add("06", "Rodolfo Sánchez T. (Maneadero)");
                Localidades.Rows.Add("07", "San Felipe");
            }
            else if (Estado == "BCS")
            {
                // Twelve rows, 01 to 12. Loreto at 05 and San Ignacio at 10 also appear under ZAC
                // (18) and SIN (22), so a name alone does not identify a state.
                Localidades.Rows.Add("01", "Ciudad Constitución");
                Localidades.Rows.Add("02", "La Paz");
                Localidades.Rows.Add("03", "Cabo San Lucas");
                Localidades.Rows.Add("04", "San José del Cabo");
                Localidades.Rows.Add("05", "Loreto");
                Localidades.Rows.Add("06", "Puerto Adolfo López Mateos");
                Localidades.Rows.Add("07", "Todos Santos");
                Localidades.Rows.Add("08", "Heroica Mulegé");
                Localidades.Rows.Add("09", "Villa Alberto Andrés Alvarado Arámburo");
                Localidades.Rows.Add("10", "San Ignacio");
                Localidades.Rows.Add("11", "Guerrero Negro");
                Localidades.Rows.Add("12", "Santa Rosalía");
            }
            else if (Estado == "CAM")
            {
                // Ten rows, ending at code 11 instead of 10.
                Localidades.Rows.Add("01", "San Francisco de Campeche");
                Localidades.Rows.Add("02", "Ciudad del Carmen");
                Localidades.Rows.Add("03", "Calkini");
                Localidades.Rows.Add("04", "Candelaria");
                Localidades.Rows.Add("05", "Escárcega");
                Localidades.Rows.Add("06", "Sabancuy");
                Localidades.Rows.Add("07", "Hopelchén");
                Localidades.Rows.Add("08", "Champotón");
                Localidades.Rows.Add("09", "Hecelchakán");
                // Code 10 has no row, so this row follows 09 directly. A lookup of CAM code 10
                // finds nothing. In the returned table, code 11 sits at index 10.
                Localidades.Rows.Add("11", "Pomuch");
            }
            else if (Estado == "CHP")
            {
                // Twenty-five rows, codes 01 to 25 with no gaps. Tonalá at 12 has the same name
                // and the same code as JAL row 12. Only the state code separates the two.
                Localidades.Rows.Add("01", "Comitán de Domínguez");
                Localidades.Rows.Add("02", "San Cristóbal de las Casas");
                Localidades.Rows.Add("03", "Tapachula de Córdova y Ordóñez");
                Localidades.Rows.Add("04", "Tuxtla Gutiérrez");
                Localidades.Rows.Add("05", "Venustiano Carranza");
                Localidades.Rows.Add("06", "Jiquipilas");
                Localidades.Rows.Add("07", "Villaflores");
                Localidades.Rows.Add("08", "Las Margaritas");
                Localidades.Rows.Add("09", "Arriaga");
                Localidades.Rows.Add("10", "Palenque");
                Localidades.Rows.Add("11", "Ocosingo");
                Localidades.Rows.Add("12", "Tonalá");
                Localidades.Rows.Add("13", "Mapastepec");
                Localidades.Rows.Add("14", "Las Rosas");
                Localidades.Rows.Add("15", "Chiapa de Corzo");
                Localidades.Rows.Add("16", "Cacahoatán");
                Localidades.Rows.Add("17", "Ocozocoautla de Espinosa");
                Localidades.Rows.Add("18", "Cintalapa de Figueroa");
                Localidades.Rows.Add("19", "Pichucalco");
                Localidades.Rows.Add("20", "Puerto Madero (San Benito)");
                Localidades.Rows.Add("21", "Pijijiapan");
                Localidades.Rows.Add("22", "Reforma");
                Localidades.Rows.Add("23", "Huixtla");
                Localidades.Rows.Add("24", "Motozintla de Mendoza");
                Localidades.Rows.Add("25", "Acala");
            }
            else if (Estado == "CHH")
            {
                // Fourteen rows spread over codes 01 to 15.
                Localidades.Rows.Add("01", "Santa Rosalía de Camargo");
                Localidades.Rows.Add("02", "Chihuahua");
                Localidades.Rows.Add("03", "Cuauhtémoc");
                Localidades.Rows.Add("04", "Delicias");
                Localidades.Rows.Add("05", "Hidalgo del Parral");
                Localidades.Rows.Add("06", "Juárez");
                Localidades.Rows.Add("07", "Nuevo Casas Grandes");
                // Code 08 has no row, so this row follows 07. The branch spans 15 code values but
                // holds 14 rows. From here on, each row's index is one less than its code's
                // number: 15 is at index 14.
                Localidades.Rows.Add("09", "Madera");
                Localidades.Rows.Add("10", "Colonia Anáhuac");
                Localidades.Rows.Add("11", "Juan Aldama");
                Localidades.Rows.Add("12", "José Mariano Jiménez");
                Localidades.Rows.Add("13", "Manuel Ojinaga");
                Localidades.Rows.Add("14", "Bachíniva");
                Localidades.Rows.Add("15", "Saucillo");
            }
            else if (Estado == "COA")
            {
                // Twenty-four rows, 01 to 24, in sequence. Frontera at 02 also appears under TAB
                // at 11, with a different code. Any code that matches localities by Nombre across
                // states would find both.
                Localidades.Rows.Add("01", "Ciudad Acuña");
                Localidades.Rows.Add("02", "Frontera");
                Localidades.Rows.Add("03", "Matamoros");
                Localidades.Rows.Add("04", "Monclova");
                Localidades.Rows.Add("05", "Parras de la Fuente");
                Localidades.Rows.Add("06", "Piedras Negras");
                Localidades.Rows.Add("07", "Sabinas");
                Localidades.Rows.Add("08", "Saltillo");
                Localidades.Rows.Add("09", "Nueva Rosita");
                Localidades.Rows.Add("10", "San Pedro");
                Localidades.Rows.Add("11", "Torreón");
                Localidades.Rows.Add("12", "Castaños");
                Localidades.Rows.Add("13", "Francisco I. Madero (Chávez)");
                Localidades.Rows.Add("14", "Cuatro Ciénegas de Carranza");
                Localidades.Rows.Add("15", "Nadadores");
                Localidades.Rows.Add("16", "Ramos Arizpe");
                Localidades.Rows.Add("17", "Nava");
                Localidades.Rows.Add("18", "Zaragoza");
                Localidades.Rows.Add("19", "San Buenaventura");
                Localidades.Rows.Add("20", "Ciudad Melchor Múzquiz");
                Localidades.Rows.Add("21", "Viesca");
                Localidades.Rows.Add("22", "Morelos");
                Localidades.Rows.Add("23", "Arteaga");
                Localidades.Rows.Add("24", "Allende");
            }
            else if (Estado == "COL")
            {
                // Five rows, 01 to 05, one of the smallest branches. With the blank row, the
                // returned table holds six rows.
                Localidades.Rows.Add("01", "Colima");
                Localidades.Rows.Add("02", "Manzanillo");
                Localidades.Rows.Add("03", "Tecoman");
                Localidades.Rows.Add("04", "Ciudad de Villa de Álvarez");
                Localidades.Rows.Add("05", "Ciudad de Armería");
            }
            else if (Estado == "DIF")
            {
                // Sixteen rows, codes 01 to 16, all with the same Nombre. A list showing only
                // Nombre would show sixteen identical entries after the blank one. A search by
                // Nombre matches all sixteen, and only Codigo tells them apart.
                Localidades.Rows.Add("01", "Ciudad de México");
                Localidades.Rows.Add("02", "Ciudad de México");
                Localidades.Rows.Add("03", "Ciudad de México");
                Localidades.Rows.Add("04", "Ciudad de México");
                Localidades.Rows.Add("05", "Ciudad de México");
                Localidades.Rows.Add("06", "Ciudad de México");
                Localidades.Rows.Add("07", "Ciudad de México");
                Localidades.Rows.Add("08", "Ciudad de México");
                Localidades.Rows.Add("09", "Ciudad de México");
                Localidades.Rows.Add("10", "Ciudad de México");
                Localidades.Rows.Add("11", "Ciudad de México");
                Localidades.Rows.Add("12", "Ciudad de México");
                Localidades.Rows.Add("13", "Ciudad de México");
                Localidades.Rows.Add("14", "Ciudad de México");
                Localidades.Rows.Add("15", "Ciudad de México");
                Localidades.Rows.Add("16", "Ciudad de México");
            }
            else if (Estado == "DUR")
            {
                // Twelve rows, 01 to 12. Francisco I. Madero at 08 is plain text here, while COA
                // 13 and NAY 07 add a bracketed suffix to the same name. An exact text comparison
                // treats the three as different.
                Localidades.Rows.Add("01", "Victoria de Durango");
                Localidades.Rows.Add("02", "Gómez Palacio");
                Localidades.Rows.Add("03", "Ciudad Lerdo");
                Localidades.Rows.Add("04", "Santiago Papasquiaro");
                Localidades.Rows.Add("05", "Canatlán");
                Localidades.Rows.Add("06", "San Juan del Río del Centauro del Norte");
                Localidades.Rows.Add("07", "Peñón Blanco");
                Localidades.Rows.Add("08", "Francisco I. Madero");
                Localidades.Rows.Add("09", "Nombre de Dios");
                Localidades.Rows.Add("10", "Vicente Guerrero");
                Localidades.Rows.Add("11", "El Salto");
                Localidades.Rows.Add("12", "Santa María del Oro");
            }
            else if (Estado == "GUA")
            {
                // Thirty-nine rows, codes 01 to 39 with no gaps. Names are kept exactly as
                // written, including capitals and abbreviations, as at 02 and 39. Comparisons
                // against Nombre must match that text character for character.
                Localidades.Rows.Add("01", "Acámbaro");
                Localidades.Rows.Add("02", "San miguel de Allende");
                Localidades.Rows.Add("03", "Celaya");
                Localidades.Rows.Add("04", "Cortazar");
                Localidades.Rows.Add("05", "Guanajuato");
                Localidades.Rows.Add("06", "Irapuato");
                Localidades.Rows.Add("07", "León de los Aldama");
                Localidades.Rows.Add("08", "Moroleón");
                Localidades.Rows.Add("09", "Salamanca");
                Localidades.Rows.Add("10", "San Francisco del Rincón");
                Localidades.Rows.Add("11", "Silao");
                Localidades.Rows.Add("12", "Jerécuaro");
                Localidades.Rows.Add("13", "Santiago Maravatío");
                Localidades.Rows.Add("14", "Romita");
                Localidades.Rows.Add("15", "Tarandacuao");
                Localidades.Rows.Add("16", "Huanímaro");
                Localidades.Rows.Add("17", "Comonfort");
                Localidades.Rows.Add("18", "Uriangato");
                Localidades.Rows.Add("19", "Pénjamo");
                Localidades.Rows.Add("20", "Cuerámaro");
                Localidades.Rows.Add("21", "Empalme Escobedo (Escobedo)");
                Localidades.Rows.Add("22", "San Luis de la Paz");
                Localidades.Rows.Add("23", "Valle de Santiago");
                Localidades.Rows.Add("24", "Abasolo");
                Localidades.Rows.Add("25", "Rincón de Tamayo");
                Localidades.Rows.Add("26", "Villagrán");
                Localidades.Rows.Add("27", "Yuriria");
                Localidades.Rows.Add("28", "Apaseo el Grande");
                Localidades.Rows.Add("29", "Purísima de Bustos");
                Localidades.Rows.Add("30", "Salvatierra");
                Localidades.Rows.Add("31", "Marfil");
                Localidades.Rows.Add("32", "San José Iturbide");
                Localidades.Rows.Add("33", "Apaseo el Alto");
                Localidades.Rows.Add("34", "Ciudad Manuel Doblado");
                Localidades.Rows.Add("35", "Jaral del Progreso");
                Localidades.Rows.Add("36", "San Diego de la Unión");
                Localidades.Rows.Add("37", "Santa Cruz Juventino Rosas");
                Localidades.Rows.Add("38", "Doctor Mora");
                Localidades.Rows.Add("39", "Dolores Hgo. Cuna de la Indep. Nal.");
            }
            else if (Estado == "GRO")
            {
                // Forty rows over codes 01 to 41.
                Localidades.Rows.Add("01", "Acapulco de Juárez");
                Localidades.Rows.Add("02", "Chilpancingo de los Bravo");
                Localidades.Rows.Add("03", "Iguala de la Independencia");
                Localidades.Rows.Add("04", "Taxco de Alarcón");
                Localidades.Rows.Add("05", "Arcelia");
                Localidades.Rows.Add("06", "Ayutla de los Libres");
                Localidades.Rows.Add("07", "Atoyac de Álvarez");
                // Code 08 has no row, so 09 follows 07. The branch therefore ends at 41 with 40
                // localities, 41 rows counting the blank one. The row count does not give the last
                // code.
                Localidades.Rows.Add("09", "San Jerónimo de Juárez");
                Localidades.Rows.Add("10", "Ciudad Apaxtla de Castrejón");
                Localidades.Rows.Add("11", "Ciudad Altamirano");
                Localidades.Rows.Add("12", "Buenavista de Cuellar");
                Localidades.Rows.Add("13", "Cutzamala de Pinzón");
                Localidades.Rows.Add("14", "Coyuca de Catalán");
                Localidades.Rows.Add("15", "Tierra Colorada");
                Localidades.Rows.Add("16", "Coyuca de Benítez");
                Localidades.Rows.Add("17", "Olinalá");
                Localidades.Rows.Add("18", "Marquelia");
                Localidades.Rows.Add("19", "Zumpango del Río");
                Localidades.Rows.Add("20", "San Luis de la Loma");
                Localidades.Rows.Add("21", "Petatlán");
                Localidades.Rows.Add("22", "La Unión");
                Localidades.Rows.Add("23", "San Luis San Pedro");
                Localidades.Rows.Add("24", "Teloloapan");
                Localidades.Rows.Add("25", "Técpan de Galeana");
                Localidades.Rows.Add("26", "Huitzuco");
                Localidades.Rows.Add("27", "Tixtla de Guerrero");
                Localidades.Rows.Add("28", "Tepecoacuilco de Trujano");
                Localidades.Rows.Add("29", "San Marcos");
                Localidades.Rows.Add("30", "Azoyú");
                Localidades.Rows.Add("31", "Tlapehuala");
                Localidades.Rows.Add("32", "San Luis Acatlán");
                Localidades.Rows.Add("33", "Chilapa de Álvarez");
                Localidades.Rows.Add("34", "Tlapa de Comonfort");
                Localidades.Rows.Add("35", "Tlalixtaquilla");
                Localidades.Rows.Add("36", "Cuajinicuilapa");
                Localidades.Rows.Add("37", "Huamuxtitlan");
                Localidades.Rows.Add("38", "Cruz Grande");
                Localidades.Rows.Add("39", "Ocotito");
                Localidades.Rows.Add("40", "Copala");
                Localidades.Rows.Add("41", "Zihuatanejo");
            }
            else if (Estado == "HID")
            {
                // Fifteen rows, 01 to 15, contiguous. Abbreviations such as "Cd." at 04 are part
                // of the text in Nombre.
                Localidades.Rows.Add("01", "Actopan");
                Localidades.Rows.Add("02", "Apan");
                Localidades.Rows.Add("03", "Pachuca de Soto");
                Localidades.Rows.Add("04", "Cd. de Fray Bernardino de Sahagún");
                Localidades.Rows.Add("05", "Tula de Allende");
                Localidades.Rows.Add("06", "Tulancingo");
                Localidades.Rows.Add("07", "Zimapan");
                Localidades.Rows.Add("08", "Huejutla de Reyes");
                Localidades.Rows.Add("09", "Tlaxcoapan");
                Localidades.Rows.Add("10", "Tizayuca");
                Localidades.Rows.Add("11", "Santiago Tulantepec");
                Localidades.Rows.Add("12", "Ixmiquilpan");
                Localidades.Rows.Add("13", "Tepeji del Rio");
                Localidades.Rows.Add("14", "Cruz Azul");
                Localidades.Rows.Add("15", "Tepeapulco");
            }
            else if (Estado == "JAL")
            {
                // Fifty-five rows over codes 01 to 56.
                Localidades.Rows.Add("01", "Ameca");
                Localidades.Rows.Add("02", "Ciudad Guzmán");
                Localidades.Rows.Add("03", "Guadalajara");
                Localidades.Rows.Add("04", "Lagos de Moreno");
                Localidades.Rows.Add("05", "Ocotlán");
                Localidades.Rows.Add("06", "Puerto Vallarta");
                Localidades.Rows.Add("07", "San Juan de los Lagos");
                Localidades.Rows.Add("08", "Tepatitlán de Morelos");
                Localidades.Rows.Add("09", "Tlaquepaque");
                Localidades.Rows.Add("10", "Zapopan");
                Localidades.Rows.Add("11", "Tlajomulco de Zúñiga");
                // Same name and code as CHP row 12. Only Estado distinguishes them.
                Localidades.Rows.Add("12", "Tonalá");
                Localidades.Rows.Add("13", "Tuxpan");
                Localidades.Rows.Add("14", "Tototlán");
                Localidades.Rows.Add("15", "San Diego de Alejandría");
                Localidades.Rows.Add("16", "La Resolana");
                Localidades.Rows.Add("17", "Atotonilco el Alto");
                Localidades.Rows.Add("18", "Jalostotitlán");
                Localidades.Rows.Add("19", "Poncitlán");
                Localidades.Rows.Add("20", "Arandas");
                Localidades.Rows.Add("21", "Talpa de Allende");
                Localidades.Rows.Add("22", "Etzatlán");
                Localidades.Rows.Add("23", "Sayula");
                Localidades.Rows.Add("24", "Ahualulco de Mercado");
                Localidades.Rows.Add("25", "Autlán de Navarro");
                Localidades.Rows.Add("26", "Magdalena");
                Localidades.Rows.Add("27", "San Julián");
                Localidades.Rows.Add("28", "Cocula");
                Localidades.Rows.Add("29", "El Grullo");
                Localidades.Rows.Add("30", "San Miguel el Alto");
                Localidades.Rows.Add("31", "Tala");
                Localidades.Rows.Add("32", "La Barca");
                Localidades.Rows.Add("33", "Jamay");
                Localidades.Rows.Add("34", "Yahualica de González Gallo");
                Localidades.Rows.Add("35", "Colotlán");
                Localidades.Rows.Add("36", "Cihuatlán");
                Localidades.Rows.Add("37", "Zapotiltic");
                Localidades.Rows.Add("38", "Villa Corona");
                Localidades.Rows.Add("39", "Teocaltiche");
                // Code 40 has no row, so 41 follows 39. With the blank row the table holds 56
                // rows: 55 localities plus 1. The last code, 56, sits at index 55.
                Localidades.Rows.Add("41", "Tequila");
                Localidades.Rows.Add("42", "El Quince (San José el Quince)");
                Localidades.Rows.Add("43", "San José el Verde (El Verde)");
                Localidades.Rows.Add("44", "Jocotepec");
                Localidades.Rows.Add("45", "Tecalitlán");
                Localidades.Rows.Add("46", "Chapala");
                Localidades.Rows.Add("47", "Ajijic");
                Localidades.Rows.Add("48", "San Ignacio Cerro Gordo");
                Localidades.Rows.Add("49", "Zacoalco de Torres");
                Localidades.Rows.Add("50", "Huejuquilla el Alto");
                Localidades.Rows.Add("51", "Villa Hidalgo");
                Localidades.Rows.Add("52", "Unión de San Antonio");
                Localidades.Rows.Add("53", "Las Pintitas");
                Localidades.Rows.Add("54", "Tamazula de Gordiano");
                Localidades.Rows.Add("55", "Acatlán de Juárez");
                Localidades.Rows.Add("56", "Valle de Guadalupe");
            }
            else if (Estado == "MEX")
            {
                // Thirty-five rows, with six code values missing between 01 and 41.
                Localidades.Rows.Add("01", "Ciudad Adolfo López Mateos");
                Localidades.Rows.Add("02", "Chimalhuacán");
                Localidades.Rows.Add("03", "Coacalco de Berriozabal");
                Localidades.Rows.Add("04", "Cuautitlán Izcalli");
                Localidades.Rows.Add("05", "Ecatepec de Morelos");
                Localidades.Rows.Add("06", "Huixquilucan de Degollado");
                Localidades.Rows.Add("07", "Los Reyes Acaquilpan (La Paz)");
                Localidades.Rows.Add("08", "Metepec");
                Localidades.Rows.Add("09", "Naucalpan de Juárez");
                Localidades.Rows.Add("10", "Ciudad Nezahualcoyotl");
                Localidades.Rows.Add("11", "Villa Nicolás Romero");
                Localidades.Rows.Add("12", "Tecamac de Felipe Villanueva");
                Localidades.Rows.Add("13", "Tepotzotlán");
                Localidades.Rows.Add("14", "Tlalnepantla de Baz");
                Localidades.Rows.Add("15", "Santa Maria Tultepec");
                Localidades.Rows.Add("16", "Tultitlán de Mariano Escobedo");
                Localidades.Rows.Add("17", "Cuautitlán");
                Localidades.Rows.Add("18", "Ixtapaluca");
                Localidades.Rows.Add("19", "Texcoco de Mora");
                Localidades.Rows.Add("20", "Toluca de Lerdo");
                Localidades.Rows.Add("21", "Valle de Chalco Solidaridad");
                Localidades.Rows.Add("22", "Tejupilco de Hidalgo");
                Localidades.Rows.Add("23", "Chalco de Díaz Covarrubias");
                Localidades.Rows.Add("24", "Amatepec");
                // Code 25 has no row, so 26 follows 24. From here, indexes fall behind codes by
                // one: 26 is at index 25.
                Localidades.Rows.Add("26", "Melchor Ocampo");
                Localidades.Rows.Add("27", "San Vicente Chicoloapan de Juárez");
                Localidades.Rows.Add("28", "Capulhuac");
                Localidades.Rows.Add("29", "Juchitepec de Mariano Riva Palacio");
                Localidades.Rows.Add("30", "Tequixquiac");
                Localidades.Rows.Add("31", "Xonacatlán");
                Localidades.Rows.Add("32", "San Mateo Atenco");
                // Codes 33, 34 and 35 have no rows, so 36 follows 32. Codes 39 to 41 below come
                // after a further gap at 37 and 38. In all, 41 − 6 = 35 rows.
                Localidades.Rows.Add("36", "Chiconcuac");
                Localidades.Rows.Add("39", "Almoloya de Juárez");
                Localidades.Rows.Add("40", "Ocoyoacac");
                Localidades.Rows.Add("41", "Zumpango");

            }
            else if (Estado == "MIC")
            {
                // Twenty-seven rows, 01 to 27, in sequence. Tuxpan at 24 also appears under JAL at
                // 13 and NAY at 03: one name, three states, three codes.
                Localidades.Rows.Add("01", "Apatzingán de la Constitución");
                Localidades.Rows.Add("02", "Los Reyes de Salgado");
                Localidades.Rows.Add("03", "Ciudad Hidalgo");
                Localidades.Rows.Add("04", "Jacona de Plancarte");
                Localidades.Rows.Add("05", "La piedad de Cabadas");
                Localidades.Rows.Add("06", "Morelia");
                Localidades.Rows.Add("07", "Pátzcuaro");
                Localidades.Rows.Add("08", "Sahuayo de Morelos");
                Localidades.Rows.Add("09", "Uruapan");
                Localidades.Rows.Add("10", "Zacapu");
                Localidades.Rows.Add("11", "Zamora de Hidalgo");
                Localidades.Rows.Add("12", "Heroica Zitácuaro");
                Localidades.Rows.Add("13", "Paracho de Verduzco");
                Localidades.Rows.Add("14", "Tangancícuaro de Arista");
                Localidades.Rows.Add("15", "Maravatío de Ocampo");
                Localidades.Rows.Add("16", "Zinapécuaro de Figueroa");
                Localidades.Rows.Add("17", "Puruándiro");
                Localidades.Rows.Add("18", "Yurécuaro");
                Localidades.Rows.Add("19", "Huetamo de Núñez");
                Localidades.Rows.Add("20", "Tacámbaro de Codallos");
                Localidades.Rows.Add("21", "Ciudad Lázaro Cárdenas");
                Localidades.Rows.Add("22", "Las Guacamayas");
                Localidades.Rows.Add("23", "Jiquilpan de Juárez");
                Localidades.Rows.Add("24", "Tuxpan");
                Localidades.Rows.Add("25", "Cotija de la Paz");
                Localidades.Rows.Add("26", "Nueva Italia de Ruiz");
                Localidades.Rows.Add("27", "Cuitzeo del Porvenir");
            }
            else if (Estado == "MOR")
            {
                // Eight rows, 01 to 08. Bracketed alternatives, as at 01, are stored as part of
                // Nombre.
                Localidades.Rows.Add("01", "Cuautla (Cuautla de Morelos)");
                Localidades.Rows.Add("02", "Cuernavaca");
                Localidades.Rows.Add("03", "Galeana");
                Localidades.Rows.Add("04", "Jojutla");
                Localidades.Rows.Add("05", "Puente de Ixtla");
                Localidades.Rows.Add("06", "Santa Rosa Treinta");
                Localidades.Rows.Add("07", "Zacatepec de Hidalgo");
                Localidades.Rows.Add("08", "Tlaquiltenango");
            }
            else if (Estado == "NAY")
            {
                // Eighteen rows, 01 to 18, contiguous. San Blas at 10 shares its name with SIN at
                // 16.
                Localidades.Rows.Add("01", "Santiago Ixcuintla");
                Localidades.Rows.Add("02", "Tepic");
                Localidades.Rows.Add("03", "Tuxpan");
                Localidades.Rows.Add("04", "Acaponeta");
                Localidades.Rows.Add("05", "Tecuala");
                Localidades.Rows.Add("06", "Compostela");
                Localidades.Rows.Add("07", "Francisco I. Madero (Puga)");
                Localidades.Rows.Add("08", "Villa Hidalgo (El Nuevo)");
                Localidades.Rows.Add("09", "Ruiz");
                Localidades.Rows.Add("10", "San Blas");
                Localidades.Rows.Add("11", "Ixtlán del Río");
                Localidades.Rows.Add("12", "Bucerías");
                Localidades.Rows.Add("13", "Las Varas");
                Localidades.Rows.Add("14", "Xalisco");
                Localidades.Rows.Add("15", "San pedro Lagunillas");
                Localidades.Rows.Add("16", "La peñita de Jaltemba");
                Localidades.Rows.Add("17", "Jala");
                Localidades.Rows.Add("18", "Ahuacatlán");
            }
            else if (Estado == "NLE")
            {
                // Nineteen rows, codes 01 to 22 with three gaps.
                Localidades.Rows.Add("01", "Ciudad Apodaca");
                Localidades.Rows.Add("02", "San Pedro Garza García");
                Localidades.Rows.Add("03", "Ciudad General Escobedo");
                // Guadalupe at 04 has the same name and the same code as ZAC row 04. Only the
                // state code separates the two rows.
                Localidades.Rows.Add("04", "Guadalupe");
                Localidades.Rows.Add("05", "Linares");
                Localidades.Rows.Add("06", "Montemorelos");
                Localidades.Rows.Add("07", "Monterrey");
                Localidades.Rows.Add("08", "Ciudad Sabinas Hidalgo");
                Localidades.Rows.Add("09", "San Nicolás de los Garza");
                Localidades.Rows.Add("10", "Ciudad Santa Catarina");
                Localidades.Rows.Add("11", "Doctor Arroyo");
                Localidades.Rows.Add("12", "Ciénega de Flores");
                Localidades.Rows.Add("13", "Hualahuises");
                // Codes 14, 16 and 19 have no rows: 15 follows 13 here, 17 comes next, and 20
                // follows 18. That makes 22 − 3 = 19 rows, and lookups for the three missing codes
                // find nothing.
                Localidades.Rows.Add("15", "Cadereyta Jiménez");
                Localidades.Rows.Add("17", "Santiago");
                Localidades.Rows.Add("18", "El cercado");
                Localidades.Rows.Add("20", "Anáhuac");
                Localidades.Rows.Add("21", "García");
                Localidades.Rows.Add("22", "Ciudad Benito Juárez");
            }
            else if (Estado == "OAX")
            {
                // Fifty-eight rows, the second-largest branch after VER.
                Localidades.Rows.Add("01", "Juchitán (Juchitán de Zaragoza)");
                Localidades.Rows.Add("02", "Oaxaca de Juárez");
                Localidades.Rows.Add("03", "Salina Cruz");
                Localidades.Rows.Add("04", "San Juan Bautista Tuxtepec");
                Localidades.Rows.Add("05", "Matías Romero Avendaño");
                Localidades.Rows.Add("06", "Heroica Ciudad de Huajuapan de León");
                Localidades.Rows.Add("07", "Loma Bonita");
                Localidades.Rows.Add("08", "Puerto Escondido");
                Localidades.Rows.Add("09", "Río Grande o Piedra Parada");
                // Code 10 has no row, so 11 follows 09. From here each index is one less than its
                // code's number: 59 is at index 58, the last row.
                Localidades.Rows.Add("11", "Santiago Suchilquitongo");
                Localidades.Rows.Add("12", "San Felipe Jalapa de Díaz");
                Localidades.Rows.Add("13", "Bahias de Huatulco");
                Localidades.Rows.Add("14", "Putla Villa de Guerrero");
                Localidades.Rows.Add("15", "Cosolapa");
                Localidades.Rows.Add("16", "Tlacolula de Matamoros");
                Localidades.Rows.Add("17", "San Pablo Villa de Mitla");
                Localidades.Rows.Add("18", "Natividad");
                Localidades.Rows.Add("19", "Teotitlán de Flores Magón");
                Localidades.Rows.Add("20", "Santa María Huatulco");
                Localidades.Rows.Add("21", "San Juan Bautista Cuicatlán");
                Localidades.Rows.Add("22", "Villa Sola de Vega");
                Localidades.Rows.Add("23", "Ocotlán de Morelos");
                Localidades.Rows.Add("24", "Villa de Zaachila");
                Localidades.Rows.Add("25", "Miahuatlán de Porfirio Díaz");
                Localidades.Rows.Add("26", "Unión Hidalgo");
                Localidades.Rows.Add("27", "El Camarón");
                Localidades.Rows.Add("28", "San Pedro Mixtepec -Dto. 22-");
                Localidades.Rows.Add("29", "Santa Cruz Itundujia");
                Localidades.Rows.Add("30", "Chahuites");
                Localidades.Rows.Add("31", "Heroica Ciudad de Ejutla de Crespo");
                Localidades.Rows.Add("32", "San Pedro Tapanatepec");
                Localidades.Rows.Add("33", "Vicente Camalote");
                Localidades.Rows.Add("34", "Villa de Tamazulápam del Progreso");
                Localidades.Rows.Add("35", "San Juan Bautista lo de Soto");
                Localidades.Rows.Add("36", "San Juan Cacahuatepec");
                Localidades.Rows.Add("37", "San Pedro Totolapa");
                Localidades.Rows.Add("38", "San Miguel el Grande");
                Localidades.Rows.Add("39", "Zimatlán de Álvarez");
                Localidades.Rows.Add("40", "San Pablo Huitzo");
                Localidades.Rows.Add("41", "San Francisco Telixtlahuaca");
                Localidades.Rows.Add("42", "Mariscala de Juárez");
                Localidades.Rows.Add("43", "Santiago Pinotepa Nacional");
                Localidades.Rows.Add("44", "Santiago Jamiltepec");
                Localidades.Rows.Add("45", "San Pedro Pochutla");
                Localidades.Rows.Add("46", "Heroica Ciudad de Tlaxiaco");
                Localidades.Rows.Add("47", "San Juan Bautista Valle Nacional");
                Localidades.Rows.Add("48", "Lagunas");
                Localidades.Rows.Add("49", "Ciudad Ixtepec");
                Localidades.Rows.Add("50", "Santiago Juxtlahuaca");
                Localidades.Rows.Add("51", "San Sebastián Tecomaxtlahuaca");
                Localidades.Rows.Add("52", "Asunción Nochixtlán");
                Localidades.Rows.Add("53", "San Francisco Ixhuatán");
                Localidades.Rows.Add("54", "San Blas Atempa");
                Localidades.Rows.Add("55", "Santo Domingo Tehuantepec");
                Localidades.Rows.Add("56", "Cuilápam de Guerrero");
                Localidades.Rows.Add("57", "El Rosario");
                Localidades.Rows.Add("58", "Santa Lucia del Camino");
                Localidades.Rows.Add("59", "San Antonio de la Cal");
            }
            else if (Estado == "PUE")
            {
                // Seventeen rows, 01 to 17, no gaps.
                Localidades.Rows.Add("01", "Atlixco");
                Localidades.Rows.Add("02", "Izúcar de Matamoros");
                Localidades.Rows.Add("03", "Puebla (Heroica Puebla)");
                Localidades.Rows.Add("04", "San Martín Texmelucan de Labastida");
                Localidades.Rows.Add("05", "Tehuacan");
                Localidades.Rows.Add("06", "Teziutlan");
                Localidades.Rows.Add("07", "San Andrés Cholula");
                Localidades.Rows.Add("08", "San Pedro Cholula");
                Localidades.Rows.Add("09", "Huauchinango");
                Localidades.Rows.Add("10", "Acatlán de Osorio");
                Localidades.Rows.Add("11", "Cuautlancingo");
                Localidades.Rows.Add("12", "Tepeaca");
                Localidades.Rows.Add("13", "Tecamachalco");
                Localidades.Rows.Add("14", "Zacatlán");
                Localidades.Rows.Add("15", "Xicotepec");
                Localidades.Rows.Add("16", "Ciudad Serdán");
                Localidades.Rows.Add("17", "Amozoc");
            }
            else if (Estado == "QUE")
            {
                // Only three rows: codes 01, 02 and 04.
                Localidades.Rows.Add("01", "Querétaro");
                Localidades.Rows.Add("02", "San Juan del Rio");
                // Code 03 has no row, so 04 follows 02. The returned table has four rows, and code
                // 04 sits at index 3, breaking the code-equals-index pattern.
                Localidades.Rows.Add("04", "El Pueblito");
            }
            else if (Estado == "ROO")
            {
                // Eight rows, 01 to 08, contiguous. Each code's number equals its row index in the
                // returned table: 04 is at index 4.
                Localidades.Rows.Add("01", "Cancún");
                Localidades.Rows.Add("02", "Cozumel");
                Localidades.Rows.Add("03", "Felipe Carrillo Puerto");
                Localidades.Rows.Add("04", "Chetumal");
                Localidades.Rows.Add("05", "Playa del Carmen");
                Localidades.Rows.Add("06", "Kantunilkín");
                Localidades.Rows.Add("07", "Isla Mujeres");
                Localidades.Rows.Add("08", "Bacalar");
            }
            else if (Estado == "SLP")
            {
                // Twenty rows, 01 to 20, contiguous. Cárdenas at 09 also appears under TAB at 01.
                Localidades.Rows.Add("01", "Ciudad Valles");
                Localidades.Rows.Add("02", "Ébano");
                Localidades.Rows.Add("03", "Matehuala");
                Localidades.Rows.Add("04", "Rioverde");
                Localidades.Rows.Add("05", "San Luis Potosí");
                Localidades.Rows.Add("06", "Soledad de Graciano Sánchez");
                Localidades.Rows.Add("07", "Charcas");
                Localidades.Rows.Add("08", "Salinas de Hidalgo");
                Localidades.Rows.Add("09", "Cárdenas");
                Localidades.Rows.Add("10", "Cerritos");
                Localidades.Rows.Add("11", "Tamuin");
                Localidades.Rows.Add("12", "Tamasopo");
                Localidades.Rows.Add("13", "Ciudad del Maíz");
                Localidades.Rows.Add("14", "Cedral");
                Localidades.Rows.Add("15", "Tierra Nueva");
                Localidades.Rows.Add("16", "Villa de Reyes");
                Localidades.Rows.Add("17", "Fracción el Refugio");
                Localidades.Rows.Add("18", "Tamazunchale");
                Localidades.Rows.Add("19", "Santa María del Río");
                Localidades.Rows.Add("20", "El Naranjo");
            }
            else if (Estado == "SIN")
            {
                // Twenty-four rows, 01 to 24. El rosario at 18 and El Rosario under OAX at 57
                // differ only in case. A case-sensitive comparison treats them as different; a
                // case-insensitive one does not.
                Localidades.Rows.Add("01", "Los Mochis");
                Localidades.Rows.Add("02", "Culiacán Rosales");
                Localidades.Rows.Add("03", "Escuinapa de Hidalgo");
                Localidades.Rows.Add("04", "Guasave");
                Localidades.Rows.Add("05", "Mazatlán");
                Localidades.Rows.Add("06", "Guamúchil");
                Localidades.Rows.Add("07", "Navolato");
                Localidades.Rows.Add("08", "Quila");
                Localidades.Rows.Add("09", "Ahome");
                Localidades.Rows.Add("10", "Higuera de Zaragoza");
                Localidades.Rows.Add("11", "Choix");
                Localidades.Rows.Add("12", "Villa Unión");
                Localidades.Rows.Add("13", "Sinaloa de Leyva");
                Localidades.Rows.Add("14", "Mocorito");
                Localidades.Rows.Add("15", "Angostura");
                Localidades.Rows.Add("16", "San Blas");
                Localidades.Rows.Add("17", "La Cruz");
                Localidades.Rows.Add("18", "El rosario");
                Localidades.Rows.Add("19", "Estación Naranjo");
                Localidades.Rows.Add("20", "Aguaruto");
                Localidades.Rows.Add("21", "Cosalá");
                Localidades.Rows.Add("22", "San Ignacio");
                Localidades.Rows.Add("23", "Topolobampo");
                Localidades.Rows.Add("24", "Lic. Benito Juárez (Campo Gobierno)");
            }
            else if (Estado == "SON")
            {
                // Fourteen rows, 01 to 14, with no gaps.
                Localidades.Rows.Add("01", "San Luis Río Colorado");
                Localidades.Rows.Add("02", "Agua Prieta");
                Localidades.Rows.Add("03", "Heroica Caborca");
                Localidades.Rows.Add("04", "Ciudad Obregón");
                Localidades.Rows.Add("05", "Empalme");
                Localidades.Rows.Add("06", "Heroica Guaymas");
                Localidades.Rows.Add("07", "Hermosillo");
                Localidades.Rows.Add("08", "Huatabampo");
                Localidades.Rows.Add("09", "Navojoa");
                Localidades.Rows.Add("10", "Heroica Nogales");
                Localidades.Rows.Add("11", "Puerto Peñasco");
                Localidades.Rows.Add("12", "Heroica Ciudad de Cananea");
                Localidades.Rows.Add("13", "Sonoita");
                Localidades.Rows.Add("14", "Magdalena de Kino");
            }
            else if (Estado == "TAB")
            {
                // Twelve rows over codes 01 to 13.
                Localidades.Rows.Add("01", "Cárdenas");
                Localidades.Rows.Add("02", "Villahermosa");
                Localidades.Rows.Add("03", "Comalcalco");
                Localidades.Rows.Add("04", "Emiliano Zapata");
                Localidades.Rows.Add("05", "Jalpa de Méndez");
                // Code 06 has no row, so 07 follows 05. From here each row sits one index below
                // its code's number: 13 is at index 12.
                Localidades.Rows.Add("07", "Macuspana");
                Localidades.Rows.Add("08", "Tenosique de Pino Suárez");
                Localidades.Rows.Add("09", "Teapa");
                Localidades.Rows.Add("10", "Paraíso");
                Localidades.Rows.Add("11", "Frontera");
                Localidades.Rows.Add("12", "Cunduacán");
                Localidades.Rows.Add("13", "Huimanguillo");
            }
            else if (Estado == "TAM")
            {
                // Twenty-one rows, 01 to 21, contiguous.
                Localidades.Rows.Add("01", "Altamira");
                Localidades.Rows.Add("02", "Ciudad Camargo");
                Localidades.Rows.Add("03", "Ciudad Madero");
                Localidades.Rows.Add("04", "Ciudad Mante");
                Localidades.Rows.Add("05", "Heroica Matamoros");
                Localidades.Rows.Add("06", "Nuevo Laredo");
                Localidades.Rows.Add("07", "Reynosa");
                Localidades.Rows.Add("08", "Ciudad Río Bravo");
                Localidades.Rows.Add("09", "San Fernando");
                Localidades.Rows.Add("10", "Tampico");
                Localidades.Rows.Add("11", "Ciudad Victoria");
                Localidades.Rows.Add("12", "González");
                Localidades.Rows.Add("13", "Jaumave");
                Localidades.Rows.Add("14", "Ciudad Gustavo Díaz Ordaz");
                Localidades.Rows.Add("15", "Estación Manuel (Úrsulo Galván)");
                Localidades.Rows.Add("16", "Xicoténcatl");
                Localidades.Rows.Add("17", "Ciudad Miguel Alemán");
                Localidades.Rows.Add("18", "Soto la Marina");
                Localidades.Rows.Add("19", "Ciudad Tula");
                Localidades.Rows.Add("20", "Nueva Ciudad Guerrero");
                Localidades.Rows.Add("21", "Valle Hermoso");
            }
            else if (Estado == "TLA")
            {
                // Six rows, 01 to 06. With the blank row, the table returned has seven rows.
                Localidades.Rows.Add("01", "Apizaco");
                Localidades.Rows.Add("02", "Villa Vicente Guerrero");
                Localidades.Rows.Add("03", "Tlaxcala (Tlaxcala de Xicotencatl)");
                Localidades.Rows.Add("04", "Huamantla");
                Localidades.Rows.Add("05", "Calpulalpan");
                Localidades.Rows.Add("06", "Chiautempan");
            }
            else if (Estado == "VER")
            {
                // Sixty-six rows, the largest branch. It sets the table's maximum size at 67 rows.
                Localidades.Rows.Add("01", "Acayucan");
                Localidades.Rows.Add("02", "Naranjos");
                Localidades.Rows.Add("03", "Boca del RÍo");
                Localidades.Rows.Add("04", "Coatepec");
                Localidades.Rows.Add("05", "Agua dulce");
                Localidades.Rows.Add("06", "Coatzacoalcos");
                Localidades.Rows.Add("07", "Córdoba");
                Localidades.Rows.Add("08", "Tres Valles");
                Localidades.Rows.Add("09", "Jáltipan de Morelos");
                Localidades.Rows.Add("10", "Xalapa-Enríquez");
                Localidades.Rows.Add("11", "Minatitlán");
                Localidades.Rows.Add("12", "Orizaba");
                Localidades.Rows.Add("13", "Papantla de Olarte");
                Localidades.Rows.Add("14", "Poza Rica de Hidalgo");
                Localidades.Rows.Add("15", "San Andrés Tuxtla");
                Localidades.Rows.Add("16", "Túxpam de Rodríguez Cano");
                Localidades.Rows.Add("17", "Veracruz");
                Localidades.Rows.Add("18", "Tierra Blanca");
                Localidades.Rows.Add("19", "Cosamaloapan");
                Localidades.Rows.Add("20", "Carlos A. Carrillo");
                Localidades.Rows.Add("21", "Pánuco");
                Localidades.Rows.Add("22", "Tampico Alto");
                Localidades.Rows.Add("23", "Tempoal de Sánchez");
                Localidades.Rows.Add("24", "Tantoyuca");
                Localidades.Rows.Add("25", "Gutiérrez Zamora");
                Localidades.Rows.Add("26", "Platón Sánchez");
                Localidades.Rows.Add("27", "Juan Rodríguez Clara");
                Localidades.Rows.Add("28", "Huatusco de Chicuellar");
                Localidades.Rows.Add("29", "Ixtaczoquitlán");
                Localidades.Rows.Add("30", "Río Blanco");
                Localidades.Rows.Add("31", "Isla");
                Localidades.Rows.Add("32", "Cuitláhuac");
                Localidades.Rows.Add("33", "Fortín de las Flores");
                Localidades.Rows.Add("34", "Alvarado");
                Localidades.Rows.Add("35", "José Cardel");
                Localidades.Rows.Add("36", "Banderilla");
                Localidades.Rows.Add("37", "Paraje Nuevo");
                Localidades.Rows.Add("38", "Playa Vicente");
                Localidades.Rows.Add("39", "Altotonga");
                Localidades.Rows.Add("40", "Juan Díaz Covarrubias");
                Localidades.Rows.Add("41", "Cuichapa");
                Localidades.Rows.Add("42", "Santiago Tuxtla");
                Localidades.Rows.Add("43", "Huayacocotla");
                Localidades.Rows.Add("44", "Paso de Ovejas");
                Localidades.Rows.Add("45", "Catemaco");
                Localidades.Rows.Add("46", "Nogales");
                Localidades.Rows.Add("47", "Las Choapas");
                Localidades.Rows.Add("48", "General Miguel Alemán (Potrero Nuevo)");
                Localidades.Rows.Add("49", "Coatzintla");
                Localidades.Rows.Add("50", "Ángel R. Cabada");
                Localidades.Rows.Add("51", "San Rafael");
                Localidades.Rows.Add("52", "Tlacojalpan");
                Localidades.Rows.Add("53", "Cosoleacaque");
                Localidades.Rows.Add("54", "Lerdo de Tejada");
                Localidades.Rows.Add("55", "Tihuatlán");
                Localidades.Rows.Add("56", "Atoyac");
                Localidades.Rows.Add("57", "Huiloapan de Cuauhtémoc");
                Localidades.Rows.Add("58", "Cazones de Herrera");
                Localidades.Rows.Add("59", "Yecuatla");
                Localidades.Rows.Add("60", "Soledad de Doblado");
                Localidades.Rows.Add("61", "Cerro Azul");
                Localidades.Rows.Add("62", "Tezonapa");
                // Codes 63, 64 and 65 have no rows, so 66 follows 62. Codes 01 to 62 sit at the
                // index of their own number. From 66 on, each index is three lower, so 69 is at
                // index 66, the last row.
                Localidades.Rows.Add("66", "Sihuapan");
                Localidades.Rows.Add("67", "El Higo");
                Localidades.Rows.Add("68", "Paso del Macho");
                Localidades.Rows.Add("69", "Tlapacoyan");
            }
            else if (Estado == "YUC")
            {
                // Six rows, 01 to 06, contiguous.
                Localidades.Rows.Add("01", "Mérida");
                Localidades.Rows.Add("02", "Tizimín");
                Localidades.Rows.Add("03", "Ticul");
                Localidades.Rows.Add("04", "Motul de Carrillo Puerto");
                Localidades.Rows.Add("05", "Valladolid");
                Localidades.Rows.Add("06", "Kanasín");
            }
            else if (Estado == "ZAC")
            {
                // Nineteen rows, 01 to 19, the last branch of the chain. Any state code not tested
                // here or above skips all branches.
                Localidades.Rows.Add("01", "Fresnillo");
                Localidades.Rows.Add("02", "Jerez de García Salinas");
                Localidades.Rows.Add("03", "Zacatecas");
                Localidades.Rows.Add("04", "Guadalupe");
                Localidades.Rows.Add("05", "Río Grande");
                Localidades.Rows.Add("06", "Ciudad Cuauhtémoc");
                Localidades.Rows.Add("07", "Ojocaliente");
                Localidades.Rows.Add("08", "Villa Hidalgo");
                Localidades.Rows.Add("09", "Villanueva");
                Localidades.Rows.Add("10", "Villa de Cos");
                Localidades.Rows.Add("11", "Nochistlán de Mejía");
                Localidades.Rows.Add("12", "Víctor Rosales");
                Localidades.Rows.Add("13", "Valparaíso");
                Localidades.Rows.Add("14", "Luis Moya");
                Localidades.Rows.Add("15", "Moyahua de Estrada");
                Localidades.Rows.Add("16", "Sombrerete");
                Localidades.Rows.Add("17", "Jalpa");
                Localidades.Rows.Add("18", "Loreto");
                Localidades.Rows.Add("19", "Juan Aldama");
            }

            // Returns the table built above: the blank row plus the matched state's rows, or only
            // the blank row. No branch returns early, so every path ends here.
            return Localidades;
        }
    }
}
