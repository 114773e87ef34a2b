using System;

namespace Briletia
{
    /// <summary>
    /// The order of these values sets their underlying numbers, so reordering changes any stored or
    /// cast values.
    /// </summary>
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
        RadioGroup
    }

    public enum InputType
    {
        Default,
        Number,
        Decimal,
    }
}
