namespace WelneVel.CommonUtils
{
    /// <summary>
    /// How the answers of an exercise type are counted.
    /// </summary>
    public enum StatisticalCategory
    {
        None,
        Single,
        Multil,
        Judge,
        Classify,
        Subjective,
        Link
    }

    /// <summary>
    /// Kind of entry in the TirManager catalogue.
    /// </summary>
    public enum TirCategory
    {
        InterQuestion,
        CommonTool,
        SubjectTool,
        Other
    }

    /// <summary>
    /// Name of the field that carries an exercise type's answers.
    /// </summary>
    public enum AnswersCategory
    {
        none,
        selected,
        optionList,
        ans,
        classificationList,
        userAnswerList,
        sentenceList,
        resultList,
        answerList,
        optionTextCon,
        answerCon
    }

    /// <summary>
    /// One exercise or tool type of the TirManager catalogue.
    /// </summary>
    public class TirModel
    {
        public TirModel(string tirId, string typeName, string typeChineseName, string version, StatisticalCategory statisticalCategory, TirCategory tirCategory, AnswersCategory answersCategory)
        {
            TirId = tirId;
            TypeName = typeName;
            TypeChineseName = typeChineseName;
            Version = version;
            StatisticalCategory = statisticalCategory;
            TirCategory = tirCategory;
            AnswersCategory = answersCategory;
        }

        public string TirId { get; }
        public string TypeName { get; }
        public string TypeChineseName { get; }
        public string Version { get; }
        public StatisticalCategory StatisticalCategory { get; }
        public TirCategory TirCategory { get; }
        public AnswersCategory AnswersCategory { get; }
    }
}
