// The web client's start: asks the server for the page's content (CreateContent, with the page's
// content type as the event type) and applies the answer: HTML blocks into the elements they name,
// then the navigation it asks for (a partial one names the content the answer holds). An error
// answer is the server's error page and replaces the document.
const token = document.querySelector('meta[name="request-verification-token"]')?.content ?? '';
const startup = window.briritorStartup ?? {};
let sessionId = '';

async function post(action, body) {
    const response = await fetch(action, {
        method: 'POST',
        headers: {
            'Content-Type': 'application/json',
            'RequestVerificationToken': token,
            'X-briritor-sessionid': sessionId
        },
        body: JSON.stringify(body)
    });
    sessionId = response.headers.get('X-briritor-sessionid') ?? sessionId;
    const text = await response.text();
    if (!response.ok || !(response.headers.get('Content-Type') ?? '').includes('json')) {
        document.open();
        document.write(text);
        document.close();
        return null;
    }
    return text ? JSON.parse(text) : {};
}

function apply(answer) {
    for (const block of answer?.html ?? []) {
        const element = document.getElementById(block.sourceid);
        if (!element) continue;
        if (block.inserttype === 'outer') element.outerHTML = block.content;
        else if (block.inserttype === 'inner') element.innerHTML = block.content;
        else element.insertAdjacentHTML('beforeend', block.content);
    }
    for (const navigation of answer?.navigation ?? []) {
        if (navigation.href) {
            if (navigation.navigateTo === 'same-window') window.location.assign(navigation.href);
            else if (navigation.navigateTo !== 'partial') window.open(navigation.href);
        }
    }
}

post('/Briritor/CreateContent', { type: startup.contentType, url: window.location.href, urlQuery: window.location.search })
    .then(apply);
