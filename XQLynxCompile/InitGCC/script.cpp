// InitGCC self test (ScriptCompiler.InitGCC): the script class of the test header
#include "{0}"

CInitGCC::CInitGCC(IScriptRuntimeCtx* ctx)
	: ScriptBase(ctx)
{
	_RetVal.SetScriptBase(this);
}

CInitGCC::~CInitGCC()
{
}

SCRIPTEXCEPTION CInitGCC::EvalBar()
{
	_RetVal[0] = BIF::CurrentBar(this);
	return SCRIPTEXCEPTION::OK;
}

double CInitGCC::GetRetVal(int bb)
{
	return _RetVal[bb];
}
