// InitGCC self test (ScriptCompiler.InitGCC): the DLL's API, as the translator's DJScriptAPI.cpp.xml writes it
#include "{0}"

DJSCRIPT_API int GetScriptVersion()
{
	return 0;
}

DJSCRIPT_API const char* GetScriptType()
{
	return "Indicator";
}

DJSCRIPT_API ScriptBase* CreateScriptObj(const char* szScriptName, IScriptRuntimeCtx* ctx)
{
	return new CInitGCC(ctx);
}

DJSCRIPT_API void ReleaseScriptObj(ScriptBase* pScriptObj)
{
	pScriptObj->Release();
}
