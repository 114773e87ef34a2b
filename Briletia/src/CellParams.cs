/*
 * Lists the kinds of row a cell layout can take, numbered from zero in declaration order, and the
 * kinds of input a text entry row can ask for.
 */
using System;

namespace Briletia
{
    public enum CellTypes
    {
        Default,
        Label,
        LabelMultiLine,
        LabelLabel,
        TwoLabel,
        ThreeLabel,
        LabelMultiLineTextEdit,
        LabelTextEdit,
        LabelTextEditDecimal,
        LabelSwitch,
        LabelSpinner,
        ListSelector,
        DatePicker,
        DatePickerWithSwitch,
        Button,
        Days,
        TimePicker,
        LabelText,
        Plot,
        RadioGroup,
        MultiImageCell,
        SecondaryHeaderCell,
        ImageCell,
        TertiaryHeaderCell,
        IconTextCell,
        TensionNameAliasCell,
        RoundImageCell,
        EditDate,
        // The names the Android adapter uses for the spinner, text and date rows.
        Drop = LabelSpinner,
        /// <summary>
        /// Drop, EditText and Date reuse existing values, so a switch can list only one name of
        /// each pair, and a Drop value equals LabelSpinner.
        /// </summary>
        EditText = LabelTextEdit,
        Date = DatePicker
    }

    public enum InputType
    {
        Default,
        Number,
        Decimal,
    }
}
