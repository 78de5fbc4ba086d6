/*
 * Describes the legacy layout of the attenuator calibration tables and answers up-converter
 * attenuation-path response queries against that layout. The constructor fills the inherited
 * CalFiles list, and the two overrides turn a channel, an output connector and an attenuator step
 * into a table name and a column index. Both overrides throw on bad input. They then send P1
 * through the inherited offset helpers and every other connector straight to the _TXRX table,
 * reporting lookup problems through the out error message. Here each attenuation-path table has 61
 * columns, so the VATT3UC case shifts the step by 30.
 */
using E7770CalFileLibrary.ErrorQueue;
using Keysight.UXM.Platform.CIU;
using System;
using System.Collections.Generic;
using System.Text;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// Matches the V1 layout except in the CHn_CUSTIF_UC_ATTEN_PATH_RESPONSE tables, which have 61
    /// columns here instead of 62, and in the VATT3UC shift, which is 30 here instead of 31.
    /// </summary>
    internal class AttenuatorInfoLegacy : AttenuatorInfoBase
    {
        #region Internal Methods

        /// <summary>
        /// All four arguments go unchanged to the base constructor; this class adds only its own
        /// table list.
        /// </summary>
        internal AttenuatorInfoLegacy(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage,
            string localStoragePath, CalFileLibrary parent)
            : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {
            // Each entry gives name, row count, column count and number, in that order (see
            // CalFile); the 76 entries are listed by Number, which runs from 1 to 76 without gaps,
            // and the lookups below must build names that match these strings exactly.
            CalFiles = new List<CalFile>
            {
                new CalFile("ATTEN_P1DB_BACKOFF", 9, 1, 1),
                new CalFile("VATT2UC_DAC_SENSITIVITY", 100, 2, 2),
                new CalFile("VATT3UC_DAC_SENSITIVITY", 100, 2, 3),
                new CalFile("VATT1DC_DAC_SENSITIVITY", 100, 2, 4),
                new CalFile("VATT2DC_DAC_SENSITIVITY", 100, 2, 5),
                new CalFile("VATT3DC_DAC_SENSITIVITY", 100, 2, 6),
                new CalFile("UC_VATT1UC_ATTEN_DEFAULT", 9, 2, 7),
                new CalFile("CUSTIF_IF_LO_ATTENUATOR", 9, 2, 8),
                new CalFile("CH1VATT1UC_RELATIVE_RESPONSE", 400, 2, 9),
                new CalFile("CH2VATT1UC_RELATIVE_RESPONSE", 400, 2, 10),
                new CalFile("CH3VATT1UC_RELATIVE_RESPONSE", 400, 2, 11),
                new CalFile("CH4VATT1UC_RELATIVE_RESPONSE", 400, 2, 12),
                new CalFile("CH5VATT1UC_RELATIVE_RESPONSE", 400, 2, 13),
                new CalFile("CH6VATT1UC_RELATIVE_RESPONSE", 400, 2, 14),
                new CalFile("CH7VATT1UC_RELATIVE_RESPONSE", 400, 2, 15),
                new CalFile("CH8VATT1UC_RELATIVE_RESPONSE", 400, 2, 16),
                new CalFile("CH9VATT1UC_RELATIVE_RESPONSE", 400, 2, 17),
                new CalFile("CH1_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 18),
                new CalFile("CH2_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 19),
                new CalFile("CH3_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 20),
                new CalFile("CH4_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 21),
                new CalFile("CH5_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 22),
                new CalFile("CH6_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 23),
                new CalFile("CH7_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 24),
                new CalFile("CH8_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 25),
                new CalFile("CH9_CUSTIF_UC_AMP_PATH_RESPONSE_TX", 401, 31, 26),
                new CalFile("CH1_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 27),
                new CalFile("CH2_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 28),
                new CalFile("CH3_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 29),
                new CalFile("CH4_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 30),
                new CalFile("CH5_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 31),
                new CalFile("CH6_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 32),
                new CalFile("CH7_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 33),
                new CalFile("CH8_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 34),
                new CalFile("CH9_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", 401, 31, 35),
                new CalFile("CH1_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 36),
                new CalFile("CH2_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 37),
                new CalFile("CH3_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 38),
                new CalFile("CH4_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 39),
                new CalFile("CH5_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 40),
                new CalFile("CH6_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 41),
                new CalFile("CH7_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 42),
                new CalFile("CH8_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 43),
                new CalFile("CH9_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX", 401, 61, 44),
                new CalFile("CH1_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 45),
                new CalFile("CH2_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 46),
                new CalFile("CH3_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 47),
                new CalFile("CH4_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 48),
                new CalFile("CH5_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 49),
                new CalFile("CH6_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 50),
                new CalFile("CH7_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 51),
                new CalFile("CH8_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 52),
                new CalFile("CH9_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX", 401, 61, 53),
                new CalFile("DC_FE_REFERENCE_PWR_PK", 9, 2, 54),
                new CalFile("DC_VATT2DC_DEFAULT", 9, 2, 55),
                new CalFile("DC_VATT3DC_DEFAULT", 9, 2, 56),
                new CalFile("CH1_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 57),
                new CalFile("CH2_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 58),
                new CalFile("CH3_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 59),
                new CalFile("CH4_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 60),
                new CalFile("CH5_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 61),
                new CalFile("CH6_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 62),
                new CalFile("CH7_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 63),
                new CalFile("CH8_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 64),
                new CalFile("CH9_CUSTIF_DC_ATTEN_RESPONSE", 403, 91, 65),
                new CalFile("CH1_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 66),
                new CalFile("CH2_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 67),
                new CalFile("CH3_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 68),
                new CalFile("CH4_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 69),
                new CalFile("CH5_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 70),
                new CalFile("CH6_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 71),
                new CalFile("CH7_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 72),
                new CalFile("CH8_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 73),
                new CalFile("CH9_CUSTIF_DC_ATTEN_RESPONSE_TXRX", 403, 91, 74),
                new CalFile("CUSTIF_UC_OFFSET_TXFRONT", 9, 2, 75),
                new CalFile("CUSTIF_DC_OFFSET_RXFRONT", 9, 1, 76)
            };
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method gives you the attenuation path up converter response trace.
        /// </summary>
        /// <param name="channel">Channel Number.</param>
        /// <param name="outputConnector">Output Connector.</param>
        /// <param name="VATT2UCStep">Variable Attenuator 2 (VATT2UC) Setting.</param>
        /// <param name="isVATT3UCAtMaxAtten">Determines whether to use VATT2UC or VATT3UC.</param>
        /// <returns>Trace.</returns>
        public override List<double> AttenPathUCResponseGetSweep(int channel, Connector outputConnector,
            int VATT2UCStep, bool isVATT3UCAtMaxAtten, out IInternalMessage errorMessage)
        {
            // The channel becomes the CHn prefix, so only 1 to 9 match the nine per-channel tables
            // above; any other value throws before a table is touched.
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // The caller's step is checked before the VATT3UC shift, so a shifted value lands in
            // 30 to 60, inside the 61 columns (0 to 60) of the attenuation-path tables.
            if (!VATT2UCStep.InRange(0, 30))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            // Builds the base name, so channel 3 gives CH3_CUSTIF_UC_ATTEN_PATH_RESPONSE; the
            // table list holds this name only with a _TX or _TXRX suffix, never bare.
            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_ATTEN_PATH_RESPONSE");
            // Only P1 takes the offset route; any other connector value falls through to the _TXRX
            // table.
            if (outputConnector == Connector.P1)
            {
                if (isVATT3UCAtMaxAtten)
                {
                    // Moves into the upper column block, so step 5 becomes column 35; step 30
                    // without VATT3UC and step 0 with it both give column 30.
                    VATT2UCStep += 30;
                }

                // The helper receives the unfinished name builder, the AttenPathUCOffsetGet and
                // GetColumn methods as delegates, and a column index that already includes the
                // shift.
                return FetchOffsetResponseSweep(filename, AttenPathUCOffsetGet, channel, GetColumn, VATT2UCStep, out errorMessage, 1);
            }

            // Appended only after the P1 branch has returned, so a P1 request never carries the
            // _TXRX suffix.
            filename.Append("_TXRX");

            if (isVATT3UCAtMaxAtten)
            {
                VATT2UCStep += 30;
            }

            // For example, channel 2 at step 4 with VATT3UC reads column 34 of
            // CH2_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX.
            return this.GetColumn(GetCalFile(filename.ToString()), VATT2UCStep, out errorMessage);
        }

        /// <summary>
        /// This method gives you the attenuation path up converter response for a given channel,
        /// output connector, variable attenuator setting, and VATT2UC or VATT3UC setting.
        /// </summary>
        /// <param name="channel">Channel Number.</param>
        /// <param name="outputConnector">Output Connector.</param>
        /// <param name="frequencyFlatnessIndex">The requested frequency flatness index.</param>
        /// <param name="VATT2UCStep">Variable Attenuator 2 (VATT2UC) Setting.</param>
        /// <param name="isVATT3UCAtMaxAtten">Determines whether to use VATT2UC or VATT3UC.</param>
        /// <returns>Loss in dB.</returns>
        public override double AttenPathUCResponseGet(int channel, Connector outputConnector,
            int frequencyFlatnessIndex, int VATT2UCStep, bool isVATT3UCAtMaxAtten, out IInternalMessage errorMessage)
        {
            // Uses the same channel and step checks as the sweep, plus a frequency index that
            // picks the row; all three throw before any lookup.
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!VATT2UCStep.InRange(0, 30))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            // The tables have 401 rows, so the rows present are 0 to 400.
            if (!frequencyFlatnessIndex.InRange(0, 400))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            // Builds the name the same way as the sweep does, so the two methods and the CalFiles
            // names must change together.
            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_ATTEN_PATH_RESPONSE");
            if (outputConnector == Connector.P1)
            {
                // Adds the same shift of 30 as the sweep, so a point and a trace asked for with
                // equal arguments come from the same column.
                if (isVATT3UCAtMaxAtten)
                {
                    VATT2UCStep += 30;
                }

                // Unlike the sweep call, this helper gets no column-reader delegate and no
                // trailing argument, and the step (column) is passed before the frequency index
                // (row).
                return FetchOffsetResponsePoint(filename, AttenPathUCOffsetGet, channel, VATT2UCStep,
                    frequencyFlatnessIndex, out errorMessage);
            }

            filename.Append("_TXRX");

            if (isVATT3UCAtMaxAtten)
            {
                VATT2UCStep += 30;
            }

            // GetValue takes the column, then the row: channel 9, index 400 and step 30 with
            // VATT3UC read column 60, row 400 of CH9_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX, the last
            // cell of that 401 by 61 table.
            return GetValue(GetCalFile(filename.ToString()), VATT2UCStep, frequencyFlatnessIndex, out errorMessage);
        }
        #endregion
    }
}
