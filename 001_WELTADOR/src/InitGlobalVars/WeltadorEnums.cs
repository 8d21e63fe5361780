namespace InitGlobalVars
{
    public enum CHECK_BAR_CODE_RET_CODE
    {
        CHECK_OK = 0,
        NOT_CURRENT_MATERIAL = -1,
        CHECK_FAIL = 999
    }

    public enum WeltadorModule
    {
        STORE = 0,
        FORMULA = 1,
        MIX = 2,
        PACKAGE = 3
    }
}
