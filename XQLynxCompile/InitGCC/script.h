// InitGCC self test (ScriptCompiler.InitGCC): a tiny script class, compiled with g++ against the runtime headers
#ifndef __CINITGCC_H__
#define __CINITGCC_H__

class CInitGCC : public ScriptBase
{
	public:
		CInitGCC(IScriptRuntimeCtx* ctx);
		virtual ~CInitGCC();
		virtual SCRIPTEXCEPTION EvalBar();
		virtual double GetRetVal(int bb);

		NumericSimpleVar _RetVal;
};

#endif
