/*
 * Drives the parameter side of Report through the Invoice sample, whose nine parameters include
 * DocKey@ at index 0, Period at 6, Customers at 7 and Remark at 8, and checks each result in the
 * text export. Values reach a parameter in three ways: direct discrete or range setters, a
 * per-parameter buffer that takes effect only when applied, and an XML batch whose Param elements
 * are matched by Name. Failures surface as exceptions whose messages are short codes such as "@4"
 * or "@11".
 */
using Xunit;

namespace B1CRBridge.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// In BATCH, DocKey@ gets one value and Customers gets two values for a multi-value
        /// parameter. Period gets a pair whose second Value is nil, which the batch turns into a
        /// range open at the top, exported as [A .. *].
        /// </summary>
        private const string BATCH = "<Params xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>"
            + "<Param><Name>DocKey@</Name><Value xsi:type='xsd:string'>7</Value></Param>"
            + "<Param><Name>Period</Name><Value xsi:type='xsd:string'>A</Value><Value xsi:nil='true' /></Param>"
            + "<Param><Name>Customers</Name><Value xsi:type='xsd:string'>C1</Value><Value xsi:type='xsd:string'>C2</Value></Param>"
            + "</Params>";
        /// <summary>
        /// PERIODS gives a multi-value range parameter four values, read in pairs: A to B, then C
        /// with a nil upper bound, so the export reads [A .. B], [C .. *].
        /// </summary>
        private const string PERIODS = "<Params xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>"
            + "<Param><Name>Periods</Name><Value xsi:type='xsd:string'>A</Value><Value xsi:type='xsd:string'>B</Value>"
            + "<Value xsi:type='xsd:string'>C</Value><Value xsi:nil='true' /></Param></Params>";

        [Fact]
        public void CountReadAndSetValues()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            Assert.Equal(9, report.GetParameterCount());
            Assert.Equal("Period", report.GetParameterByIndex(6).getName());
            // Kind 1 marks the range parameter and kind 0 the discrete one, which matches the
            // setter checks in WrongIndexKindOrBoundsAreRefused.
            Assert.Equal(1, report.GetParameterByIndex(6).getDiscreteOrRangeKind());
            Assert.Equal(0, report.GetParameterByName("DocKey@").getDiscreteOrRangeKind());
            Assert.True(report.GetParameterByName("Customers").getAllowMultipleValues());
            Assert.False(report.IsParameterLinked(0));

            report.SetDiscreteParameterValue(0, "7");
            report.SetRangeParameterValue(6, "A", "M", false, false);
            // An empty string sets an explicit empty value, which the export prints as "(no
            // value)", unlike a parameter that was never given a value.
            report.SetDiscreteParameterValue(8, "");
            string text = TestFiles.Export(report);
            Assert.Contains("Parameter DocKey@ = 7", text);
            Assert.Contains("Parameter Period = [A .. M]", text);
            Assert.Contains("Parameter Remark = (no value)", text);
        }

        [Fact]
        public void WrongIndexKindOrBoundsAreRefused()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // Valid indexes run from 0 to 8 here, so 9 and -1 both give "@4". An unknown name also
            // throws, but no code is checked for it.
            Assert.Equal("@4", TestFiles.Error(() => report.GetParameterByIndex(9)));
            Assert.ThrowsAny<System.Exception>(() => report.GetParameterByName("Missing"));
            Assert.Equal("@4", TestFiles.Error(() => report.SetDiscreteParameterValue(-1, "x")));
            Assert.Equal("@4", TestFiles.Error(() => report.IsParameterLinked(9)));
            // The discrete setter on the range parameter, or the range setter on the discrete one,
            // gives "@9". A range with both bounds null gives "@10". Buffering into a parameter
            // that doesn't allow multiple values gives "@11".
            Assert.Equal("@9", TestFiles.Error(() => report.SetDiscreteParameterValue(6, "x")));
            Assert.Equal("@9", TestFiles.Error(() => report.SetRangeParameterValue(0, "a", "b", false, false)));
            Assert.Equal("@10", TestFiles.Error(() => report.SetRangeParameterValue(6, null, null, true, true)));
            Assert.Equal("@11", TestFiles.Error(() => report.AddDiscreteParameterValueToBuffer(0, "x")));
        }

        [Fact]
        public void BufferAddsClearsAndApplies()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            report.AddDiscreteParameterValueToBuffer(7, "C1");
            report.AddDiscreteParameterValueToBuffer(7, "C2");
            // Buffered values don't show until they are applied, so the export line stays empty.
            Assert.Contains("Parameter Customers = \n", TestFiles.Export(report));
            report.ApplyParamaterValuesInBuffer(7);
            Assert.Contains("Parameter Customers = C1, C2", TestFiles.Export(report));

            // Clearing drops the earlier C1 and C2 from the buffer, so the second apply leaves
            // only C3.
            report.ClearParamaterValuesInBuffer(7);
            report.AddDiscreteParameterValueToBuffer(7, "C3");
            report.ApplyParamaterValuesInBuffer(7);
            Assert.Contains("Parameter Customers = C3", TestFiles.Export(report));
        }

        [Fact]
        public void BatchSetsDiscreteOpenRangeAndMultipleValues()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            report.SetParametersInBatch(BATCH);
            string text = TestFiles.Export(report);
            Assert.Contains("Parameter DocKey@ = 7", text);
            Assert.Contains("Parameter Period = [A .. *]", text);
            Assert.Contains("Parameter Customers = C1, C2", text);

            report = TestFiles.Load(TestFiles.Report("", "<parameter name='Periods' kind='range' multiple='true' />"));
            report.SetParametersInBatch(PERIODS);
            Assert.Contains("Parameter Periods = [A .. B], [C .. *]", TestFiles.Export(report));
        }

        [Fact]
        public void BatchRefusesWrongValueCountAndBadXml()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // Each of these gives "@11": a second value for the single-valued DocKey@, a Period
            // with only its lower bound, and an odd value count for the multi-value range. XML
            // that can't be parsed gives "@14".
            Assert.Equal("@11", TestFiles.Error(() => report.SetParametersInBatch(BATCH.Replace(">7</Value>", ">7</Value><Value xsi:type='xsd:string'>8</Value>"))));
            Assert.Equal("@11", TestFiles.Error(() => report.SetParametersInBatch(BATCH.Replace("<Value xsi:nil='true' />", ""))));
            Assert.Equal("@14", TestFiles.Error(() => report.SetParametersInBatch("<Params><Param>")));
            report = TestFiles.Load(TestFiles.Report("", "<parameter name='Periods' kind='range' multiple='true' />"));
            Assert.Equal("@11", TestFiles.Error(() => report.SetParametersInBatch(PERIODS.Replace("<Value xsi:nil='true' />", ""))));
        }

        [Fact]
        public void BatchSkipsLinkedParameters()
        {
            string file = TestFiles.Report("", "<parameter name='DocKey@' linked='true' /><parameter name='ObjectId@' />");
            Report report = TestFiles.Load(file);
            Assert.True(report.IsParameterLinked(0));
            // The linked DocKey@ keeps no value even though the batch names it. Period and
            // Customers are absent from this report, and the batch passes over them without an
            // error.
            report.SetParametersInBatch(BATCH.Replace("</Params>", "<Param><Name>ObjectId@</Name><Value xsi:type='xsd:string'>13</Value></Param></Params>"));
            string text = TestFiles.Export(report);
            Assert.Contains("Parameter DocKey@ = \n", text);
            Assert.Contains("Parameter ObjectId@ = 13", text);
        }

        [Fact]
        public void SpecialLayoutAppliesTheBatchAtOutput()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // SetSpecialLayoutParams takes the same batch format, and its values show up once the
            // report is exported.
            report.SetSpecialLayoutParams(BATCH);
            Assert.Contains("Parameter Customers = C1, C2", TestFiles.Export(report));
        }
    }
}
