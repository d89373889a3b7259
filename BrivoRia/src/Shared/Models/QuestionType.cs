namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// The kind of a survey question, which decides the page used to answer it.
    /// </summary>
    public enum QuestionType
    {
        Age,
        AmountRangeSelect,
        AmountWithUnitCode,
        AmountWithUnitCodeInt,
        Barcode,
        BasketSurvey,
        BinaryList,
        BrandSelectionWithoutDatabase,
        BrandSelectionWithoutDatabaseFlavourType,
        CallBackBarcode,
        CallBackList,
        Camera,
        Choice,
        CriteriaShuffle,
        CustomNumeric,
        Date,
        DateTime,
        DecimalList,
        Empty,
        EndOfGroup,
        EndOfQuestionGroup,
        FamilyPersonSelect,
        Float,
        GroupSearch,
        GroupSelection,
        Image,
        ImageSelection,
        Localization,
        Matrix,
        MultiLevelList,
        MultiList,
        MultiSelect,
        MultiSelectImage,
        MultipleProductSelection,
        NPS,
        NPSList,
        NestedRating,
        OnlyPhoto,
        OpenNumeric,
        PICK5,
        Photo,
        PhotoShelfMsMondelez,
        Picker,
        PriceRangeSelect,
        ProductSearch,
        ProductSelect,
        ProductSelection,
        RadioButton,
        Rating,
        Repeatable,
        ReplicateFlag,
        RotationOrder,
        SearchableSelect,
        Selection,
        Shop,
        SingleSelect,
        SingleSelectImage,
        SingleSelectImageRandom,
        Slider,
        Switch,
        Text,
        Time,
        TitleOrderedSelect,
        ValidatedSingle,
        WeeklyDate,
        WeeklyDynamic,

        // The names SurveyPage routes by, joined to the names the answer pages test.
        /// <summary>A single choice (SelectQuestionPage).</summary>
        SingleChoice = SingleSelect,
        /// <summary>A multiple choice with its maximum (SelectQuestionPage, the summary).</summary>
        MultiChoice = MultiSelect,
        MultipleSelection = MultiSelect,
        /// <summary>A single choice among images (SelectQuestionPage).</summary>
        Images = SingleSelectImageRandom,
        /// <summary>A whole number with a unit (DecimalAnswerPage); IQL compares it.</summary>
        Number = Float,
        /// <summary>An amount with a unit (DecimalAnswerPage).</summary>
        Decimal = AmountWithUnitCode,
        /// <summary>A whole-number amount without a unit picker (DecimalAnswerPage).</summary>
        Integer = AmountWithUnitCodeInt,

        // The names BasketSurveyPage routes by, joined to the names SurveyPage and the answer
        // pages use, so that a basket question of either vocabulary reaches its answer page.
        Radiobutton = RadioButton,
        Dropdown = SingleSelect,
        ImageQuestion = SingleSelectImage,
        Checkbox = MultiSelect,
        Quantity = Number,
        Price = Decimal,
        Product = ProductSelection,
        ProductList = MultipleProductSelection,
        Linkset = GroupSelection,
        BarcodeNoCameraOption = CallBackBarcode,
        PhotoNoUserInput = OnlyPhoto,
        Range = Localization,
        Rank = ShopLocalization,
        SingleSelectSearch = ProductSearch,

        // The shop question that SurveyPage routes by, joined to the name ShopSelectionPage tests.
        /// <summary>A shop from the panel's list, or another one by name (ShopSelectionPage).</summary>
        ShopLocalization = Shop,
    }
}
